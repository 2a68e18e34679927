/*
 * Requests the game settings from the API and passes on only the settings list. prep_action sends
 * a body holding config with the current timestamp, which makes the base class send a signed POST.
 * It also points the request at the /game path. sub_callback_success walks data, then config, then
 * settings. It reports MalformedJSON at the first level that is missing or of the wrong type.
 */
using System.Security.Cryptography;
using System.Collections;

using RenleRia.Errors;
using RenleRia.Utility;
using RenleRia.Net;

namespace RenleRia.ApiActions.Internal
{
		public class GCSSettingsAction : GCBaseApiRequestAction
		{
				private const string TIMESTAMP_KEY = "timestamp";
				private const string CONFIG_KEY = "config";
				private const string SETTINGS_KEY = "settings";
                private const string CONFIG_PATH = "/game";
            
				public GCSSettingsAction ()
				{
				}
		
				//=========================================================================
				protected override void prep_action ()
				{
				
						Hashtable curConfig = new Hashtable ();
						curConfig.Add (TIMESTAMP_KEY, DateTimeUtils.get_epoch_utc_timestamp ());
						m_body.Add (CONFIG_KEY, curConfig);

                        // The path is appended to m_server_url in place, before the base class
                        // builds the URL from it.
                        m_server_url = m_server_url + CONFIG_PATH;
				}

				//=========================================================================
				// Callbacks
		
				//=========================================================================
				protected override void sub_callback_success (object data, GCHttpCall response)
				{
						// check the data elements
						Hashtable curData = data as Hashtable;
			
						if (curData == null) {
								// Failures here call the base method directly, skipping this
								// class's sub_callback_failure override.
								base.sub_callback_failure (GCErrorCodes.MalformedJSON, response);
								return;
						}
			
						if (!curData.ContainsKey (CONFIG_KEY)) {
								base.sub_callback_failure (GCErrorCodes.MalformedJSON, response);
								return;
						}
			
						curData = curData [CONFIG_KEY] as Hashtable;
						if (curData == null) {
								base.sub_callback_failure (GCErrorCodes.MalformedJSON, response);
								return;
						}

						if (!curData.ContainsKey (SETTINGS_KEY)) {
								base.sub_callback_failure (GCErrorCodes.MalformedJSON, response);
								return;
						}
			
						ArrayList settingsList = curData [SETTINGS_KEY] as ArrayList;
						if (settingsList == null) {
								base.sub_callback_failure (GCErrorCodes.MalformedJSON, response);
								return;
						}
				
						// Success listeners receive the settings ArrayList, not the whole data
						// table.
						base.sub_callback_success (settingsList, response);
				}
		
				//=========================================================================
				protected override void sub_callback_failure (object error, GCHttpCall response)
				{
						// this allows us to capture errors and handle them as we need to
			

						base.sub_callback_failure (error, response);
				}
		}
}
