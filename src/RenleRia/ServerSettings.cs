using System.Collections;
using RenleRia.ApiActions.Internal;
using UnityEngine;

namespace RenleRia
{
	/// <summary>
	/// The settings the server sends (entries {"name": ..., "value": ...} of config.settings). A new
	/// value is announced with KVOCentral on this object, with the setting's name as the key.
	/// </summary>
	public class ServerSettings
	{
		private const string NAME_KEY = "name";
		private const string VALUE_KEY = "value";

		private readonly Hashtable m_settings = new Hashtable();

		public object get_setting(string key)
		{
			return m_settings[key];
		}

		internal void fetch()
		{
			GCSSettingsAction action = new GCSSettingsAction();
			action.add_success_listener(settings_received);
			action.add_failure_listener((failed_action, error) => Debug.LogWarning("ServerSettings: the settings could not be fetched: " + error));
			action.run_action();
		}

		private void settings_received(GCBaseAction action, object data)
		{
			Debug.Log("ServerSettings: " + ((ArrayList)data).Count + " settings from the server");
			foreach (object entry in (ArrayList)data)
			{
				Hashtable setting = entry as Hashtable;
				if (setting == null || !(setting[NAME_KEY] is string))
				{
					continue;
				}
				string name = (string)setting[NAME_KEY];
				object value = setting[VALUE_KEY];
				if (object.Equals(m_settings[name], value))
				{
					continue;
				}
				KVOCentral.will_change_key(this, name, value);
				m_settings[name] = value;
				KVOCentral.did_change_key(this, name, value);
			}
		}
	}
}
