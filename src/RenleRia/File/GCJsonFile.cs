using System.Collections;
using System.Text;
using RenleRia.Utility;

namespace RenleRia.File
{
	/// <summary>
	/// A file of settings, one JSON object of keys and values. An encrypted file holds that text as
	/// RC4 bytes under a key.
	/// </summary>
	public class GCJsonFile
	{
		private Hashtable m_settings = new Hashtable();
		private string m_path;
		private bool m_encrypted;
		private string m_key;

		public ICollection keys
		{
			get { return m_settings.Keys; }
		}

		/// <summary>
		/// Starts an empty file that save_file writes to this path.
		/// </summary>
		public void create_file(string path)
		{
			m_settings = new Hashtable();
			m_path = path;
			m_encrypted = false;
			m_key = null;
		}

		public bool load_file(string path)
		{
			return load_file(path, false, null);
		}

		/// <summary>
		/// False when the file is missing or is not a JSON object (a wrong key gives no JSON).
		/// </summary>
		public bool load_file(string path, bool encrypted, string key)
		{
			if (!System.IO.File.Exists(path))
			{
				return false;
			}
			byte[] data = System.IO.File.ReadAllBytes(path);
			if (encrypted && !Crypto.gc_rc4_byte_decrypt(data, key))
			{
				return false;
			}
			Hashtable settings = JSONUtility.decode_json(Encoding.UTF8.GetString(data)) as Hashtable;
			if (settings == null)
			{
				return false;
			}
			m_settings = settings;
			m_path = path;
			m_encrypted = encrypted;
			m_key = key;
			return true;
		}

		public object get_setting(string key, object default_value = null)
		{
			return m_settings.ContainsKey(key) ? m_settings[key] : default_value;
		}

		public void set_setting(string key, object value)
		{
			m_settings[key] = value;
		}

		public bool save_file()
		{
			return save_file_as(m_path, m_encrypted, m_key, false);
		}

		/// <summary>
		/// Writes the settings to the path; with safe_save the old file stays whole until the new one
		/// is written (FileUtils.safe_save).
		/// </summary>
		public bool save_file_as(string path, bool encrypted, string key, bool safe_save)
		{
			if (string.IsNullOrEmpty(path))
			{
				return false;
			}
			byte[] data = Encoding.UTF8.GetBytes(JSONUtility.encode_json(m_settings));
			if (encrypted)
			{
				Crypto.gc_rc4_byte_encrypt(data, key);
			}
			if (safe_save)
			{
				return FileUtils.safe_save(path, data);
			}
			try
			{
				System.IO.File.WriteAllBytes(path, data);
			}
			catch (System.Exception)
			{
				return false;
			}
			return true;
		}
	}
}
