using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Text;
using RenleRia;
using UnityEngine;

using Debug = UnityEngine.Debug;

public class SaveStateExporter
{
	private class SaveFileAppendixAndHeader
	{
		public SaveFileAppendixType appendix_type;
		public uint[] header;

		public SaveFileAppendixAndHeader(SaveFileAppendixType appendix_type, uint[] header)
		{
			this.appendix_type = appendix_type;
			this.header = header;
		}
	}

	// NOTE: Update the items below when necessary to support new versions:
	private enum FileHeaderIndices: byte
	{
		HeaderSizeIndex,
		FileCompressionIndex,
		FileEncryptionIndex,
		FileCounterIndex,
		NumIndices
	}
	private const byte SAVE_FILE_VERSION = 3;
	private const int FILE_HEADER_SIZE = 16; // FileHeaderIndices.NumIndices * sizeof(uint)
	private const int FILE_HEADER_PLUS_VERSION_SIZE = 1 + FILE_HEADER_SIZE;

	// There is an _A version and a _B version of a save file.
	// Each time we save, we flip between the two.
	// If we detect that a save file is invalid on load, we can back it up and try loading the older version of the file.
	private enum SaveFileAppendixType : byte
	{
		Primary = 0,
		Secondary = 1,
		Tertiary = 2,
	}
	private const string PRIMARY_SAVE_FILE_NAME_APPENDIX = "_A";
	private const string SECONDARY_SAVE_FILE_NAME_APPENDIX = "_B";
	private const string TERTIARY_SAVE_FILE_NAME_APPENDIX = "_C";
	private const string SAVE_FILE_EXTENSION = ".sav";

	private const int FILE_HEADER_SIZE_V2 = 12; // FileHeaderIndicesV2.NumIndices * sizeof(uint)
	private const int FILE_HEADER_PLUS_VERSION_SIZE_V2 = 1 + FILE_HEADER_SIZE_V2;
	private enum FileHeaderIndicesV2: byte
	{
		HeaderSizeIndex,
		FileCompressionIndex,
		FileEncryptionIndex,
		NumIndices
	}

	private static string s_encryption_key = String.Empty;
	private static bool s_encryption_enabled = false;
	private static bool s_compression_enabled = false;

	private static SaveFileAppendixType s_file_appendix_to_use = SaveFileAppendixType.Primary;

	// Thread safety lock used around file i/o:
	private static readonly object s_file_lock = new object();

	// Save to tertiary file
	public static void save_tertiary_file(string save_file_name,
										  Dictionary<string, int> int_dictionary,
										  Dictionary<string, float> float_dictionary,
										  Dictionary<string, string> string_dictionary,
										  uint file_counter)
	{
		// The current appendix is saved and restored around the write because
		// save_game_state_to_file switches it on success; without the restore the A/B alternation
		// would be lost after a backup.
		SaveFileAppendixType original_file_appendix = s_file_appendix_to_use;

		// Force out exporter to save to tertiary save file, regardless what was planned

		s_file_appendix_to_use = SaveFileAppendixType.Tertiary;
		save_game_state_to_file(save_file_name,
			int_dictionary,
			float_dictionary,
			string_dictionary,
			file_counter);

		// After a successful tertiary save, switch_file_appendix_to_be_used has already moved
		// Tertiary to Primary; this line puts back the appendix that was planned before.
		s_file_appendix_to_use = original_file_appendix;
	}

	// Save to primary/secondaty file
	public static bool save_game_state_to_file(string save_file_name,
											   Dictionary<string, int> int_dictionary,
											   Dictionary<string, float> float_dictionary,
											   Dictionary<string, string> string_dictionary,
											   uint file_counter)
	{
		if (String.IsNullOrEmpty(save_file_name) == true)
		{
			Debug.LogError("Failed to save game data: Save file name was null or empty!");
			return false;
		}

		// First, let's serialize the int and string data into a single byte array so that we can easily optionally compress and/or encrypt it:
		byte[] serialized_int_data = serialize_dictionary(int_dictionary);
		byte[] serialized_float_data = serialize_dictionary(float_dictionary);
		byte[] serialized_string_data = serialize_string_dictionary(string_dictionary);
		// The three parts are placed back to back in a fixed order: ints, floats, then strings;
		// parse_data_chunk reads them back in the same order.
		int total_data_size = (serialized_int_data.Length + serialized_float_data.Length + serialized_string_data.Length);
		byte[] serialized_data = null;

		try
		{
			serialized_data = new byte[total_data_size];
		}
		catch (OutOfMemoryException e)
		{
			Debug.LogError("Failed to allocate serialized_data of size: " + total_data_size + " bytes! " + e.ToString());
			return false;
		}

		// Concatenate int and string data:
		uint target_offset = 0;
		concatenate_data(serialized_int_data, serialized_data, ref target_offset);
		concatenate_data(serialized_float_data, serialized_data, ref target_offset);
		concatenate_data(serialized_string_data, serialized_data, ref target_offset);

		// Optionally encrypt serialized data:
		if (s_encryption_enabled == true)
		{
			// Encryption runs on the data only; the version byte and header stay readable so the
			// loader can tell whether to decrypt.
			RenleRia.Crypto.gc_rc4_byte_encrypt(serialized_data, s_encryption_key);
		}

		// Lock here to protect the file operations:
		lock (s_file_lock)
		{
			try
			{
				// Header layout is four 32-bit values: header size (16), compression flag,
				// encryption flag and file counter; the loader picks the file with the higher
				// counter.
				byte[] file_header = create_file_header(file_counter);

				string save_file_path = get_save_file_path(save_file_name, s_file_appendix_to_use);

				create_data_directory_if_needed();

				// FileMode.Create truncates the file first, so a crash during the write leaves
				// this file partial; the other A/B file is untouched.
				FileStream file_writer = new FileStream(save_file_path, FileMode.Create); // Create = Means always create if file didn't exist, or overwrite if it did exist

				try
				{
					// Write version first:
					file_writer.WriteByte(SAVE_FILE_VERSION);

					// Write header next, which says something about the file contents:
					file_writer.Write(file_header, 0, file_header.Length);

					// Write actual contents last (compressed and/or encrypted if appropriate):
					file_writer.Write(serialized_data, 0, serialized_data.Length);

				} finally {
					if (file_writer != null)
					{
						file_writer.Dispose();
					}
				}

				// The appendix flips only after a full successful write, so a failed save leaves
				// the next attempt aimed at the same file and the other file keeps the last good
				// state.
				switch_file_appendix_to_be_used();

				return true;
			}
			catch (System.Exception e)
			{
				Debug.LogError("Failed to save game data: " + e.ToString());
				return false;
			}
		} // end lock
	}

	// Load from primary/secondaty file
	public static bool load_game_state_from_file(string save_file_name,
												 Dictionary<string, int> int_dictionary,
												 Dictionary<string, float> float_dictionary,
												 Dictionary<string, string> string_dictionary,
												 ref uint file_counter)
	{
		if (String.IsNullOrEmpty(save_file_name) == true)
		{
			Debug.LogError("Failed to load game data: Save file name was null or empty! " + save_file_name);
			return false;
		}

		// 0. Adjusts old save files to the current save file version
		run_patch_check(save_file_name);

		// 1. read both files (if available), get header and read time from filename (appendix) part
		//    choose the one with highest file counter, get header and chosen filename
		SaveFileAppendixAndHeader save_file_appendix_and_header = determine_latest_save_file(save_file_name);
		// The appendix is set before the read succeeds, so on every later failure return the next
		// save overwrites the newest file rather than the older one.
		s_file_appendix_to_use = save_file_appendix_and_header.appendix_type;
		string save_file_path_chosen = get_save_file_path(save_file_name, s_file_appendix_to_use);
		UnityHelper.debug_output_function_info("save_file_path_chosen: " + save_file_path_chosen, "appendix: " + s_file_appendix_to_use);
		uint[] file_header = save_file_appendix_and_header.header;

		if (file_header == null)
		{
			// No files exist so we can return immediately:
			return false;
		}

		if (File.Exists(save_file_path_chosen) == false)
		{
			// No previous game data saved, apparently:
			UnityEngine.Debug.LogWarning("Previous save data not found.");
			return false;
		}

		byte[] data_chunk = null; // Leave uninitialized to signal failure if we don't initialize it properly.

		// Lock here to protect the file operations:
		lock (s_file_lock)
		{
			try
			{
				// Open the file so that we can read the data:
				using (FileStream file_reader = new FileStream(save_file_path_chosen, FileMode.Open, FileAccess.Read)) // NOTE: no sharing so far..
				{
					// Check version first:
					int version_num = file_reader.ReadByte();
					// Run_patch_check must have upgraded older files before this point; any
					// version other than SAVE_FILE_VERSION is rejected here instead of being
					// parsed with the wrong header size.
					if (version_num != SAVE_FILE_VERSION)
					{
						Debug.LogError("Read save file version as: " + version_num.ToString() + ", current save file version is: " + SAVE_FILE_VERSION.ToString() + " - file should already have been patched!");
						return false;
					}

					// Query the real file size:
					int file_size_in_bytes = (int)file_reader.Length;

					// Check if file is empty:
					if (file_size_in_bytes <= FILE_HEADER_PLUS_VERSION_SIZE)
					{
						UnityEngine.Debug.LogWarning("Game save file was empty.");
						return false;
					}

					// All is well, let's read the header:
					file_reader.Seek(FILE_HEADER_PLUS_VERSION_SIZE, SeekOrigin.Begin); // seek to start position of data chunk, i.e. beyond the header and the version number

					int data_chunk_size_in_bytes = file_size_in_bytes - FILE_HEADER_PLUS_VERSION_SIZE;

					data_chunk = new byte[data_chunk_size_in_bytes]; // allocate the buffer that describes how the exact byte length of the save data

					int num_bytes_read = file_reader.Read(data_chunk, 0, data_chunk_size_in_bytes);

					if (num_bytes_read != data_chunk_size_in_bytes)
					{
						Debug.LogError("Failed to read game save data from file!");
						return false;
					}
				}
			}
			catch (System.Exception e)
			{
				Debug.LogError("Failed to load game data: " + e.ToString());
				return false;
			}
		} // end lock

		// NOTE: Start reading the actual payload of the file (we don't need to keep the file locked while processing the data chunk):
		bool is_encrypted = Convert.ToBoolean(file_header[(int)FileHeaderIndices.FileEncryptionIndex]);
		file_counter = file_header[(int)FileHeaderIndices.FileCounterIndex];

		if (is_encrypted == true)
		{
			// Decrypt data chunk:
			if (decrypt_data_chunk_in_place(data_chunk) == false)
			{
				return false;
			}
		}

		// Parse data chunk and write game state to memory:
		if (parse_data_chunk(data_chunk, int_dictionary, float_dictionary, string_dictionary) == false)
		{
			return false;
		}

		// Back up to the tertiary file, unless we just loaded from it:
		if (s_file_appendix_to_use != SaveFileAppendixType.Tertiary)
		{
			// Checking if we should back up the file.
			bool should_backup_to_tertiary = true;

			// Check for file existence
			if (File.Exists(get_save_file_path(save_file_name, SaveFileAppendixType.Tertiary)))
			{
				try
				{
					// Checking File Date; If the difference is greater than a day, it is eligible for tertiary backup
					TimeSpan time_difference = File.GetLastWriteTime(save_file_path_chosen) - File.GetLastWriteTime(get_save_file_path(save_file_name, SaveFileAppendixType.Tertiary));
					// The backup is refreshed only when the loaded file is at least a day newer
					// than the tertiary file; if the write times cannot be read, the backup is
					// made anyway.
					if (time_difference.TotalDays < 1.0)
					{
						should_backup_to_tertiary = false;
					}
				}
				catch (Exception e)
				{
					Debug.LogWarning("SaveStateExporter::load_game_state_from_file - Cannot get file write time: " + e);
					should_backup_to_tertiary = true;
				}
			}

			// Backup to tertiary
			if (should_backup_to_tertiary)
			{
				save_tertiary_file(save_file_name, int_dictionary, float_dictionary, string_dictionary, file_counter);
			}
		}

		// Switch the appendix so the next save doesn't overwrite the file we just loaded:
		switch_file_appendix_to_be_used();

		return true;
	}

	public static void save_additional_data_file(string data_file_name, byte[] raw_data)
	{
		if (string.IsNullOrEmpty(data_file_name) == true)
		{
			Debug.LogError("Failed to save file: Data file name was null or empty!");
			return;
		}

		// A null array throws here, since only an empty one is checked.
		if (raw_data.Length == 0)
		{
			Debug.LogError("Failed to save file: Data array was empty!");
			return;
		}

		string data_file_path = get_save_file_directory() + "/" + data_file_name;

		// Lock here to protect the file operations:
		lock (s_file_lock)
		{
			try
			{
				if (File.Exists(data_file_path) == false)
				{
					create_data_directory_if_needed();
				}

				File.WriteAllBytes(data_file_path, raw_data);
			}
			catch (System.Exception e)
			{
				Debug.LogError("Failed to save additional game file: " + e.ToString());
			}
		} // end lock
	}

	public static void load_additional_data_file(string data_file_name, ref byte[] raw_data)
	{
		if (string.IsNullOrEmpty(data_file_name) == true)
		{
			Debug.LogError("Failed to load file: Data file name was null or empty!");
			return;
		}

		string data_file_path = get_save_file_directory() + "/" + data_file_name;

		// Lock here to protect the file operations:
		lock (s_file_lock)
		{
			try
			{
				if (File.Exists(data_file_path) == true)
				{
					raw_data = File.ReadAllBytes(data_file_path);
				}
				else
				{
					Debug.LogError("Could not data file: " + data_file_name);
				}
			}
			catch (System.Exception e)
			{
				Debug.LogError("Failed to load additional game file: " + e.ToString());
			}
		} // end lock
	}

	public static void delete_save_files(string save_file_name)
	{
		if (string.IsNullOrEmpty(save_file_name) == true)
		{
			Debug.LogError("Failed to delete game data: Save file name was null or empty!");
			return;
		}

		string primary_save_file_path = get_save_file_path(save_file_name, SaveFileAppendixType.Primary);
		string secondary_save_file_path = get_save_file_path(save_file_name, SaveFileAppendixType.Secondary);
		string tertiary_save_file_path = get_save_file_path(save_file_name, SaveFileAppendixType.Tertiary);

		// Remove primary, secondary, and tertiary file if they exist
		if (File.Exists(primary_save_file_path) == true)
		{
			File.Delete(primary_save_file_path);
		}
		if (File.Exists(secondary_save_file_path) == true)
		{
			File.Delete(secondary_save_file_path);
		}
		if (File.Exists(tertiary_save_file_path) == true)
		{
			File.Delete(tertiary_save_file_path);
		}
	}

	public static void set_encryption_key(string encryption_key)
	{
		// An empty or null key is rejected and the previous key stays in use.
		if (string.IsNullOrEmpty(encryption_key) == false)
		{
			s_encryption_key = encryption_key;
		}
		else
		{
			Debug.LogError("Invalid save file encryption key!");
		}
	}

	public static void set_file_encryption(bool encryption_enabled)
	{
		if (encryption_enabled == true)
		{
			// Encryption can only be turned on after a key is set; turning it off is always
			// allowed.
			if (s_encryption_key == null || s_encryption_key.Length <= 0)
			{
				Debug.LogError("Could not enable save file encryption: The encryption key is not set yet!");
				return;
			}
		}

		s_encryption_enabled = encryption_enabled;
	}

	public static void set_file_compression(bool compression_enabled)
	{
		s_compression_enabled = compression_enabled;
	}

	public static string get_save_file_directory()
	{
		string storage_path_result = DeviceUtilities.internal_storage_path;

		// Falls back to persistentDataPath when no internal storage path is set.
		return (string.IsNullOrEmpty(storage_path_result) ? UnityEngine.Application.persistentDataPath : storage_path_result);
	}
	/// <summary>
	/// The tertiary file always lives under persistentDataPath, while A and B follow
	/// get_save_file_directory, so the backup stays put when the internal storage path changes.
	/// </summary>
	private static string get_save_file_path(string save_file_name, SaveFileAppendixType file_type)
	{
		if (file_type == SaveFileAppendixType.Primary)
		{
			save_file_name += PRIMARY_SAVE_FILE_NAME_APPENDIX;
		}
		else if (file_type == SaveFileAppendixType.Secondary)
		{
			save_file_name += SECONDARY_SAVE_FILE_NAME_APPENDIX;
		}
		else if (file_type == SaveFileAppendixType.Tertiary)
		{
			// Always put tertiary save in documents folder (persistentDataPath)
			string target_save_file_path = UnityEngine.Application.persistentDataPath;
			return target_save_file_path + "/" + save_file_name + TERTIARY_SAVE_FILE_NAME_APPENDIX + SAVE_FILE_EXTENSION;
		}

		return get_save_file_directory() + "/" + save_file_name + SAVE_FILE_EXTENSION;
	}

	private static void switch_file_appendix_to_be_used()
	{
		if (s_file_appendix_to_use == SaveFileAppendixType.Primary)
		{
			s_file_appendix_to_use = SaveFileAppendixType.Secondary;
		}
		else
		{
			s_file_appendix_to_use = SaveFileAppendixType.Primary;
		}
	}

	private static bool decrypt_data_chunk_in_place(byte[] data_chunk)
	{
		if (string.IsNullOrEmpty(s_encryption_key) == true)
		{
			Debug.LogError("Failed to load game save file: File is encrypted, but the encryption key is not set yet!");
			return false;
		}

		if (RenleRia.Crypto.gc_rc4_byte_decrypt(data_chunk, s_encryption_key) == true)
		{
			return true;
		}

		return false;
	}

	private static bool parse_data_chunk(byte[] data_chunk, Dictionary<string, int> int_dictionary, Dictionary<string, float> float_dictionary, Dictionary<string, string> string_dictionary)
	{
		CodeProfiler.start_trace();

		// On a parsing error the dictionaries may be left partly filled, and false is returned.
		bool parsed = true;
		try
		{
			int save_data_byte_index = 0;

			// A null dictionary skips its section without moving the read index, so null may only
			// be passed for trailing sections.
			if (int_dictionary != null)
			{
				deserialize_dictionary(int_dictionary, data_chunk, ref save_data_byte_index);
			}
			if (float_dictionary != null)
			{
				deserialize_dictionary(float_dictionary, data_chunk, ref save_data_byte_index);
			}
			if (string_dictionary != null)
			{
				deserialize_string_dictionary(string_dictionary, data_chunk, ref save_data_byte_index);
			}
		}
		catch (Exception e)
		{
			UnityHelper.debug_output_function_info(new object[] { "Failed to parse data chunk: " + e.ToString() });
			parsed = false;
		}

		CodeProfiler.end_trace();
		return parsed;
	}

	private static SaveFileAppendixAndHeader determine_latest_save_file(string save_file_name)
	{
		// Both files are read with the current 16-byte header size, so files in an older format
		// fail the size check and count as missing.
		uint[] primary_header = read_file_header(get_save_file_path(save_file_name, SaveFileAppendixType.Primary), FILE_HEADER_SIZE);
		uint[] secondary_header = read_file_header(get_save_file_path(save_file_name, SaveFileAppendixType.Secondary), FILE_HEADER_SIZE);

		if (primary_header != null && secondary_header != null)
		{
			uint primary_counter = primary_header[(int)FileHeaderIndices.FileCounterIndex];
			uint secondary_counter = secondary_header[(int)FileHeaderIndices.FileCounterIndex];
			// On a tie the primary file wins; a file whose header fails to read counts as absent,
			// so a corrupt newer file falls back to the other one.
			if (primary_counter >= secondary_counter)
			{
				return new SaveFileAppendixAndHeader(SaveFileAppendixType.Primary, primary_header);
			}
			else
			{
				return new SaveFileAppendixAndHeader(SaveFileAppendixType.Secondary, secondary_header);
			}
		}
		else if (primary_header != null && secondary_header == null)
		{
			return new SaveFileAppendixAndHeader(SaveFileAppendixType.Primary, primary_header);
		}
		else if (primary_header == null && secondary_header != null)
		{
			return new SaveFileAppendixAndHeader(SaveFileAppendixType.Secondary, secondary_header);
		}

		// Check for tertiary save (worst, backup save!)
		if (File.Exists(get_save_file_path(save_file_name, SaveFileAppendixType.Tertiary)))
		{
			return new SaveFileAppendixAndHeader(SaveFileAppendixType.Tertiary, read_file_header(get_save_file_path(save_file_name, SaveFileAppendixType.Tertiary), FILE_HEADER_SIZE));
		}

		// None are valid, it's a new save file
		UnityHelper.debug_output_function_info(new object[] { "Starting new file. If this isn't first run, something went WRONG!" });
		// A null header tells load_game_state_from_file that no save exists; Primary is returned
		// so the first save goes to _A.
		return new SaveFileAppendixAndHeader(SaveFileAppendixType.Primary, null);
	}

	private static uint[] read_file_header(string save_file_path, int file_header_size_in_bytes)
	{
		try
		{
			CodeProfiler.start_trace();

			using (FileStream file_reader = new FileStream(save_file_path, FileMode.Open, FileAccess.Read))
			{
				// Skip version number
				file_reader.Seek(1, SeekOrigin.Begin);

				// All is well, let's read the header:
				byte[] header_buffer = new byte[file_header_size_in_bytes]; // allocate the buffer that describes the necessary information to parse the save data (is the data compressed? is the data encrypted? etc..)

				int num_bytes_read = file_reader.Read(header_buffer, 0, file_header_size_in_bytes);
				if (num_bytes_read != file_header_size_in_bytes)
				{
					Debug.LogError("Failed to read file header from save data!");
					return null;
				}

				// Parse header:
				uint[] parsed_header = new uint[file_header_size_in_bytes / sizeof(uint)];
				Buffer.BlockCopy(header_buffer, 0, parsed_header, 0, file_header_size_in_bytes);
				uint header_size_prefix = parsed_header[(int)FileHeaderIndices.HeaderSizeIndex];
				// The first header value must equal the expected header size; this tells a current
				// header apart from an older, shorter one.
				if (header_size_prefix != file_header_size_in_bytes)
				{
					Debug.LogError("Save file corruption: Inconsistent file header sizes!");
					return null;
				}

				CodeProfiler.end_trace();

				return parsed_header;
			}
		}
		catch (System.Exception e)
		{
			Debug.LogWarning("Failed to read file header: " + e.ToString());
			return null;
		}
	}

	private static byte[] create_file_header(uint file_counter)
	{
		// Pack values in one by one:
		uint[] file_header = new uint[(int)FileHeaderIndices.NumIndices];
		file_header[(int)FileHeaderIndices.HeaderSizeIndex] = FILE_HEADER_SIZE;

		if (s_compression_enabled == true)
		{
			file_header[(int)FileHeaderIndices.FileCompressionIndex] = 1;
		}
		else
		{
			file_header[(int)FileHeaderIndices.FileCompressionIndex] = 0;
		}

		if (s_encryption_enabled == true)
		{
			file_header[(int)FileHeaderIndices.FileEncryptionIndex] = 1;
		}
		else
		{
			file_header[(int)FileHeaderIndices.FileEncryptionIndex] = 0;
		}

		file_header[(int)FileHeaderIndices.FileCounterIndex] = file_counter;


		// Convert uints to unsigned bytes by copying data over:
		byte[] file_header_bytes = new byte[FILE_HEADER_SIZE];
		Buffer.BlockCopy(file_header, 0, file_header_bytes, 0, FILE_HEADER_SIZE);

		return file_header_bytes;
	}

	private static void create_data_directory_if_needed()
	{
		string data_directory = get_save_file_directory();
		if (Directory.Exists(data_directory) == false)
		{
			Directory.CreateDirectory(data_directory);
		}
	}

	private static byte[] serialize_dictionary<T>(Dictionary<string, T> the_dictionary)
	{
		// Null check:
		if (the_dictionary == null)
		{
			Debug.LogWarning("Dictionary was null.");
			return new byte[0];
		}

		// Initialize data serialization buffer:
		byte[] serialized_data = null;
		int dictionary_size = the_dictionary.Count;
		const int INT_BYTE_WIDTH = 4; // 32-bit integer = 4 bytes wide
		List<string> key_string_list = new List<string>(dictionary_size);
		List<T> value_list = new List<T>(dictionary_size);

		// Error handling:
		if (key_string_list == null)
		{
			Debug.LogError("Failed to allocate key_string_list while serializing dictionary!");
			return null;
		}
		if (value_list == null)
		{
			Debug.LogError("Failed to allocate value_list while serializing dictionary!");
			return null;
		}

		// Cache serialization properties:
		int key_string_length = (dictionary_size * INT_BYTE_WIDTH); // Start at 4 bytes for each key_string_length storage slot
		foreach (KeyValuePair<string, T> keyValuePair in the_dictionary)
		{
			value_list.Add(keyValuePair.Value);
			key_string_list.Add(keyValuePair.Key);
			key_string_length += keyValuePair.Key.Length;
		}
		int byte_width_for_type = get_size_of_type<T>();

		// Create serialization buffer:
		int serialization_buffer_size = INT_BYTE_WIDTH + (dictionary_size * byte_width_for_type) + key_string_length;
		serialized_data = new byte[serialization_buffer_size];

		// Error handling:
		if (serialized_data == null)
		{
			Debug.LogError("Failed to allocate serialized_data of size: " + serialization_buffer_size + " bytes!");
			return null;
		}

		// Dictionary size
		byte[] byte_buffer = BitConverter.GetBytes(dictionary_size);
		Buffer.BlockCopy(byte_buffer, 0, serialized_data, 0, INT_BYTE_WIDTH);

		// Values are written first:
		int target_offset = INT_BYTE_WIDTH;
		for (uint i = 0; i < value_list.Count; ++i)
		{
			T[] item_to_serialize = new T[1];

			if (item_to_serialize == null)
			{
				Debug.LogError("Failed to allocate value_to_serialize_as_array while serializing dictionary!");
				return null;
			}

			item_to_serialize[0] = value_list[(int)i];

			// Buffer.BlockCopy copies the raw bytes of the value, so values are stored in the
			// platform's byte order.
			Buffer.BlockCopy(item_to_serialize, 0, serialized_data, target_offset, byte_width_for_type);
			target_offset += byte_width_for_type;
		}

		// Then the strings:
		for (int i = 0; i < dictionary_size; ++i)
		{
			int string_length = key_string_list[i].Length;
			// Store strings length to make it possible to reconstruct the string during deserialization:
			byte_buffer = BitConverter.GetBytes(string_length);
			Buffer.BlockCopy(byte_buffer, 0, serialized_data, target_offset, INT_BYTE_WIDTH);
			target_offset += INT_BYTE_WIDTH;
			// Store string characters:
			byte[] string_as_bytes = System.Text.Encoding.ASCII.GetBytes(key_string_list[i]);
			Buffer.BlockCopy(string_as_bytes, 0, serialized_data, target_offset, string_length);
			target_offset += string_as_bytes.Length;
		}

		return serialized_data;
	}

	private static void deserialize_dictionary<T>(Dictionary<string, T> the_dictionary, byte[] raw_save_data, ref int save_data_byte_index)
	{
		// Read dictionary size from first 4 bytes of metadata:
		const int INT_BYTE_WIDTH = 4; // 32-bit integer = 4 bytes wide
		int dictionary_size = BitConverter.ToInt32(raw_save_data, save_data_byte_index);
		save_data_byte_index += INT_BYTE_WIDTH;

		// Read back the values first (fixed size):
		T[] values_array = new T[dictionary_size];
		int values_array_byte_size = dictionary_size * get_size_of_type<T>();
		Buffer.BlockCopy(raw_save_data, save_data_byte_index, values_array, 0, values_array_byte_size); // NOTE: BlockCopy is the fastest way to copy byte array data.
		save_data_byte_index += values_array_byte_size;

		// Then read back the strings:
		List<string> string_list = new List<string>(dictionary_size);
		for (int i = 0; i < dictionary_size; ++i)
		{
			int string_length = BitConverter.ToInt32(raw_save_data, save_data_byte_index);
			save_data_byte_index += INT_BYTE_WIDTH;

			byte[] char_array = new byte[string_length];
			Buffer.BlockCopy(raw_save_data, save_data_byte_index, char_array, 0, string_length);
			save_data_byte_index += string_length;
			string_list.Add(System.Text.Encoding.ASCII.GetString(char_array));
		}

		// Create keys-values pairs:
		for (int i = 0; i < dictionary_size; ++i)
		{
			string key_string = string_list[i];
			// Existing keys are overwritten and others added; entries already in the dictionary
			// but missing from the file are left in place.
			if (the_dictionary.ContainsKey(key_string))
			{
				the_dictionary[key_string] = values_array[i];
			}
			else
			{
				the_dictionary.Add(key_string, values_array[i]);
			}
		}
	}

	private static byte[] serialize_string_dictionary(Dictionary<string, string> the_dictionary)
	{
		// Null check:
		if (the_dictionary == null)
		{
			Debug.LogError("Dictionary was null!");
			// An empty dictionary, just its count of zero, so the file still loads.
			return new byte[4];
		}

		// Initialize data serialization buffer:
		byte[] serialized_data = null;
		int dictionary_size = the_dictionary.Count;
		uint int_data_size = 4; // 32-bit integer = 4 bytes wide
		List<string> key_string_list = new List<string>(dictionary_size);
		List<string> value_string_list = new List<string>(dictionary_size);

		// Error handling:
		if (key_string_list == null)
		{
			Debug.LogError("Failed to allocate key_string_list while serializing dictionary!");
			return null;
		}
		if (value_string_list == null)
		{
			Debug.LogError("Failed to allocate value_list while serializing dictionary!");
			return null;
		}

		// Cache serialization properties:
		uint key_string_length = (uint)(dictionary_size * int_data_size); // Start at 4 bytes for each key_string_length storage slot
		uint value_string_length = (uint)(dictionary_size * int_data_size); // Start at 4 bytes for each value_string_length_storage slot
		foreach (KeyValuePair<string, string> keyValuePair in the_dictionary)
		{
			key_string_list.Add(keyValuePair.Key);
			value_string_list.Add(keyValuePair.Value);
			key_string_length += (uint)keyValuePair.Key.Length;
			value_string_length += (uint)System.Text.Encoding.UTF8.GetByteCount(keyValuePair.Value);
		}

		// Create serialization buffer:
		serialized_data = new byte[int_data_size + key_string_length + value_string_length];

		// Error handling:
		if (serialized_data == null)
		{
			Debug.LogError("Failed to allocate serialized_data of size: " + (int_data_size + key_string_length + value_string_length) + " bytes!");
			return null;
		}

		// Dictionary size
		byte[] byte_buffer = BitConverter.GetBytes((uint)dictionary_size);
		Buffer.BlockCopy(byte_buffer, 0, serialized_data, 0, (int)int_data_size);

		// Values are written first:
		int target_offset = 4;
		for (int i = 0; i < value_string_list.Count; ++i)
		{
			uint value_byte_count = (uint)System.Text.Encoding.UTF8.GetByteCount(value_string_list[i]);

			byte_buffer = BitConverter.GetBytes(value_byte_count);
			Buffer.BlockCopy(byte_buffer, 0, serialized_data, target_offset, (int)int_data_size);
			target_offset += 4;
			byte[] char_array = System.Text.Encoding.UTF8.GetBytes(value_string_list[i]);
			Buffer.BlockCopy(char_array, 0, serialized_data, target_offset, (int)value_byte_count);
			target_offset += char_array.Length;
		}

		// Then the key strings:
		for (int i = 0; i < dictionary_size; ++i)
		{
			int string_length = key_string_list[i].Length;
			// Store strings length to make it possible to reconstruct the string during deserialization:
			byte_buffer = BitConverter.GetBytes(string_length);
			Buffer.BlockCopy(byte_buffer, 0, serialized_data, target_offset, 4);
			target_offset += 4;
			// Store string characters:
			byte[] string_as_bytes = System.Text.Encoding.ASCII.GetBytes(key_string_list[i]);
			Buffer.BlockCopy(string_as_bytes, 0, serialized_data, target_offset, string_length);
			target_offset += string_as_bytes.Length;
		}

		return serialized_data;
	}

	private static void deserialize_string_dictionary(Dictionary<string, string> the_dictionary, byte[] raw_save_data, ref int save_data_byte_index)
	{
		// Read dictionary size from first 4 bytes of metadata:
		int dictionary_size = BitConverter.ToInt32(raw_save_data, save_data_byte_index);
		// The entry count sets how many value strings and then key strings are read.
		save_data_byte_index += 4; // vs: save_data_byte_index += sizeof(int); <- we assume the sizeof a 32-bit int is 4 bytes

		// Then read back the strings:
		List<string> value_string_list = new List<string>(dictionary_size);
		for (int i = 0; i < dictionary_size; ++i)
		{
			int string_length = BitConverter.ToInt32(raw_save_data, save_data_byte_index);
			save_data_byte_index += 4;

			byte[] char_array = new byte[string_length];
			Buffer.BlockCopy(raw_save_data, save_data_byte_index, char_array, 0, string_length);
			save_data_byte_index += string_length;

			string the_string = System.Text.Encoding.UTF8.GetString(char_array);
			value_string_list.Add(the_string);
		}

		// Read back the strings:
		List<string> key_string_list = new List<string>(dictionary_size);
		for (int i = 0; i < dictionary_size; ++i)
		{
			int string_length = BitConverter.ToInt32(raw_save_data, save_data_byte_index);
			save_data_byte_index += 4;

			byte[] char_array = new byte[string_length];
			Buffer.BlockCopy(raw_save_data, save_data_byte_index, char_array, 0, string_length);
			save_data_byte_index += string_length;

			key_string_list.Add(System.Text.Encoding.ASCII.GetString(char_array));
		}

		// Create keys-values pairs:
		for (int i = 0; i < dictionary_size; ++i)
		{
			string key_string = key_string_list[i];
			if (the_dictionary.ContainsKey(key_string))
			{
				the_dictionary[key_string] = value_string_list[i];
			}
			else
			{
				the_dictionary.Add(key_string, value_string_list[i]);
			}
		}
	}

	// NOTE: Obviously only works for value types..
	private static int get_size_of_type<T>()
	{
		Type type = typeof(T);
		if (type == typeof(System.Int32))
		{
			return 4;
		}
		else if (type == typeof(System.UInt32))
		{
			return 4;
		}
		else if (type == typeof(System.Single))
		{
			return 4;
		}
		else
		{
			Debug.LogError("Unsupported Type: " + type.ToString());
			// A size of 0 means values of that type are neither written nor read, only keys.
			return 0;
		}
	}

	private static void concatenate_data(byte[] source_buffer, byte[] target_buffer, ref uint target_offset)
	{
		// The caller must size the target buffer to hold every source at its offset; the offset
		// moves forward by each source's length.
		Buffer.BlockCopy(source_buffer, 0, target_buffer, (int)target_offset, source_buffer.Length);
		target_offset += (uint)source_buffer.Length;
	}

	private static byte? read_file_version(string save_file_path)
	{
		try
		{
			using (FileStream file_reader = new FileStream(save_file_path, FileMode.Open, FileAccess.Read))
			{
				int version_num = file_reader.ReadByte();
				// -1 from ReadByte means the file is empty; that returns null, the same as a file
				// that could not be opened.
				return (version_num == -1) ? null : (byte?)version_num;
			}
		}
		catch (Exception e)
		{
			Debug.LogWarning("Failed to read file version: " + e.ToString());
			return null;
		}
	}

	private static byte[] get_data_chunk_at_offset(string save_file_path, int offset)
	{
		try
		{
			using (FileStream file_reader = new FileStream(save_file_path, FileMode.Open, FileAccess.Read))
			{
				file_reader.Seek(offset, SeekOrigin.Begin); // Skip ahead
				int data_chunk_size_in_bytes = (int)file_reader.Length - offset;
				byte[] data_chunk = new byte[data_chunk_size_in_bytes];
				file_reader.Read(data_chunk, 0, data_chunk_size_in_bytes);
				return data_chunk;
			}
		}
		catch (Exception e)
		{
			Debug.LogWarning("Failed to get data chunk at offset " + offset + ": " + e.ToString());
			return null;
		}
	}

	private static int get_num_completed_puzzles_from_older_version_file(string save_file_path, int header_plus_version_byte_size)
	{
		int puzzles_completed = 0;
		uint[] file_header = read_file_header(save_file_path, FILE_HEADER_SIZE_V2);
		byte[] data_chunk = get_data_chunk_at_offset(save_file_path, header_plus_version_byte_size);
		if (file_header != null && data_chunk != null)
		{
			bool is_encrypted = Convert.ToBoolean(file_header[(int)FileHeaderIndicesV2.FileEncryptionIndex]);
			if (is_encrypted == true)
			{
				// Decrypt data chunk:
				if (decrypt_data_chunk_in_place(data_chunk) == false)
				{
					// -1 marks a file that could not be decrypted, so it ranks the same as a file
					// of another version when the two files are compared.
					return -1;
				}
			}
			Dictionary<string, int> int_dictionary = new Dictionary<string, int>();

			// Parse data chunk and write game state to memory:
			parse_data_chunk(data_chunk, int_dictionary, null, null); // The current implementation assumes we don't use float or string values..
			int num_puzzle_groups = PuzzleGroupManager.Instance.PuzzleGroupsTotal;
			for (int pg_id = 0; pg_id < num_puzzle_groups; ++pg_id)
			{
				// One bit per puzzle, so each puzzle group counts at most NUM_PUZZLES_IN_GROUP (16)
				// bits; bits past 16 in a longer stored array are dropped by the length reset
				// below, and shorter arrays are padded with false.
				BitArray puzzle_bit_array = get_bit_array_from_int_dictionary(int_dictionary, "PG_" + pg_id + "::puzzle_status", PuzzleGroup.NUM_PUZZLES_IN_GROUP);
				if (puzzle_bit_array.Length != PuzzleGroup.NUM_PUZZLES_IN_GROUP)
				{
					puzzle_bit_array.Length = PuzzleGroup.NUM_PUZZLES_IN_GROUP; // NOTE: When setting length explicitly, empty bits are automatically understood as false == bit disabled..
				}
				foreach (bool puzzle_complete in puzzle_bit_array)
				{
					if (puzzle_complete == true)
					{
						++puzzles_completed;
					}
				}
			}
		}

		return puzzles_completed;
	}

	private static BitArray get_bit_array_from_int_dictionary(Dictionary<string, int> int_dictionary, string prefix, int default_size, bool default_value = false)
	{
		int bit_count = 0;
		if (int_dictionary.TryGetValue(prefix + "len", out bit_count))
		{
			if (bit_count > 0)
			{
				BitArray bit_array;
				// The array takes the larger of the stored bit count and default_size, so an update
				// that grows default_size still loads older shorter data.
				if (default_size > bit_count)
				{
					// Don't shorten existing bit arrays that were more lengthy when they were saved.
					bit_array = new BitArray(default_size, default_value);
				}
				else
				{
					// When the stored data is larger (after an update), use this for the bit array size instead
					bit_array = new BitArray(bit_count, default_value);
				}
				// Each stored int holds 32 bits, keyed as prefix plus a two-digit index; for
				// example a length of 70 reads entries "00", "01" and "02" (ceil(70 / 32) = 3),
				// and missing entries read as all-false.
				for (int i = 0; i < Mathf.CeilToInt((float)bit_count / 32.0f); ++i)
				{
					// Try getting dictionary entry from filesystem:
					int dictionary_entry;
					int_dictionary.TryGetValue(prefix + i.ToString("00"), out dictionary_entry);

					// The loop stops at the array's length, so when default_size is smaller than
					// the stored length the extra bits are never written, and when it is larger
					// the tail keeps default_value.
					for (int dictionary_bit = 0; dictionary_bit < 32 && (i * 32 + dictionary_bit) < bit_array.Count; ++dictionary_bit)
					{
						bit_array.Set((i * 32 + dictionary_bit), (((dictionary_entry >> dictionary_bit) & 1) == 1));
					}
				}
				return bit_array;
			}
		}
		return new BitArray(default_size, default_value);
	}

	private static void try_move_file_from_external_to_internal(string save_file_name, SaveFileAppendixType appendix_type)
	{
		string internal_storage_path = UnityEngine.Application.persistentDataPath;
		if (!string.IsNullOrEmpty(internal_storage_path))
		{
			// This builds the path under persistentDataPath directly; get_save_file_path may
			// instead use the internal storage path, and when both are the same the move is
			// skipped.
			string original_save_file_path = internal_storage_path + "/" + save_file_name;
			if (appendix_type == SaveFileAppendixType.Primary)
			{
				original_save_file_path += PRIMARY_SAVE_FILE_NAME_APPENDIX + SAVE_FILE_EXTENSION;
			}
			else if (appendix_type == SaveFileAppendixType.Secondary)
			{
				original_save_file_path += SECONDARY_SAVE_FILE_NAME_APPENDIX + SAVE_FILE_EXTENSION;
			}

			string target_save_file_path = get_save_file_path(save_file_name, appendix_type);
			// When both paths match, copying would overwrite the file with itself and then delete
			// it, so the move stops here.
			if (target_save_file_path.Equals(original_save_file_path))
			{
				Debug.Log("Internal storage path is the same as Application.persistentDataPath, skipping move attempt.");
				return;
			}

			if (File.Exists(original_save_file_path))
			{
				try
				{
					byte[] contents = null;
					using (FileStream file_reader = new FileStream(original_save_file_path, FileMode.Open, FileAccess.Read))
					{
						contents = new byte[file_reader.Length]; // Read all
						file_reader.Read(contents, 0, contents.Length);
					}
					using (FileStream file_writer = new FileStream(target_save_file_path, FileMode.Create))
					{
						file_writer.Write(contents, 0, contents.Length);
					}
					// Copy succeeded, dispose of the original
					try
					{
						File.Delete(original_save_file_path);
					}
					catch (Exception e)
					{
						Debug.LogError("After copying to internal storage, failed to delete " + original_save_file_path + " from external storage: " + e.ToString());
					}
				}
				catch (Exception e)
				{
					Debug.LogError("Failed to copy " + original_save_file_path + " from external to internal storage: " + e.ToString());
				}
				// This message is logged even when the copy failed and was caught above.
				Debug.Log("Moved " + original_save_file_path + " to " + target_save_file_path + " successfully!");
			}
		}
	}

	private static void run_patch_check(string save_file_name)
	{
		// Patching save files for Movies Rock Puzzle is pointless, as this functionality is being removed in an update NOW..
		if (PuzzleMain.CurrentGame == PuzzleMain.CurrentGameType.Moviez)
		{
			return;
		}

		// Files are moved before version checks, so the patching below and the later load read
		// them from the current save directory.
		try_move_file_from_external_to_internal(save_file_name, SaveFileAppendixType.Primary);
		try_move_file_from_external_to_internal(save_file_name, SaveFileAppendixType.Secondary);

		string primary_save_file_path = get_save_file_path(save_file_name, SaveFileAppendixType.Primary);
		string secondary_save_file_path = get_save_file_path(save_file_name, SaveFileAppendixType.Secondary);
		byte? primary_save_file_version = null;
		byte? secondary_save_file_version = null;
		if (File.Exists(primary_save_file_path) == true)
		{
			primary_save_file_version = read_file_version(primary_save_file_path);
		}
		if (File.Exists(secondary_save_file_path) == true)
		{
			secondary_save_file_version = read_file_version(secondary_save_file_path);
		}

		if (primary_save_file_version != null && secondary_save_file_version != null)
		{
			// We have two files, process accordingly:
			if (primary_save_file_version < SAVE_FILE_VERSION && secondary_save_file_version < SAVE_FILE_VERSION)
			{
				int num_puzzles_completed_in_primary_save_file = -1;
				if (primary_save_file_version == 2)
				{
					num_puzzles_completed_in_primary_save_file = get_num_completed_puzzles_from_older_version_file(primary_save_file_path, FILE_HEADER_PLUS_VERSION_SIZE_V2);
					Debug.Log("# completed puzzles in " + primary_save_file_path + ": " + num_puzzles_completed_in_primary_save_file);
				}
				int num_puzzles_completed_in_secondary_save_file = -1;
				if (secondary_save_file_version == 2)
				{
					num_puzzles_completed_in_secondary_save_file = get_num_completed_puzzles_from_older_version_file(secondary_save_file_path, FILE_HEADER_PLUS_VERSION_SIZE_V2);
					Debug.Log("# completed puzzles in " + secondary_save_file_path + ": " + num_puzzles_completed_in_secondary_save_file);
				}
				// Files whose version is not 2 keep -1 here, so a readable v2 file always beats an
				// unreadable or other-version file; the winner gets counter 1 and the loser 0, so
				// the winner is loaded first after patching.
				if (num_puzzles_completed_in_primary_save_file > num_puzzles_completed_in_secondary_save_file) // Prioritize progress!
				{
					// Both files are rewritten with patch_old_save_file(2, ...) even when one of
					// them is not version 2; that call reads from the v2 data offset regardless of
					// the file's real version.
					patch_old_save_file(2, primary_save_file_path, 1);
					patch_old_save_file(2, secondary_save_file_path, 0);
				}
				else if (num_puzzles_completed_in_primary_save_file < num_puzzles_completed_in_secondary_save_file)
				{
					patch_old_save_file(2, secondary_save_file_path, 1);
					patch_old_save_file(2, primary_save_file_path, 0);
				}
				else
				{
					// Both have same amount of completed puzzles, prioritize latest write time in that case:
					DateTime last_write_time_primary = File.GetLastWriteTime(primary_save_file_path);
					DateTime last_write_time_secondary = File.GetLastWriteTime(secondary_save_file_path);
					Debug.Log("# completed puzzles were the same in both files, using last write time: last_write_time_primary: " + last_write_time_primary.ToString() + ", last_write_time_secondary: " + last_write_time_secondary.ToString());
					if (last_write_time_primary >= last_write_time_secondary)
					{
						patch_old_save_file(2, primary_save_file_path, 1);
						patch_old_save_file(2, secondary_save_file_path, 0);
					}
					else
					{
						patch_old_save_file(2, secondary_save_file_path, 1);
						patch_old_save_file(2, primary_save_file_path, 0);
					}
				}
			}
			else if ((primary_save_file_version < SAVE_FILE_VERSION) && secondary_save_file_version >= SAVE_FILE_VERSION)
			{
				// A mixed pair keeps only the current-version file; the older file is deleted
				// rather than patched, so the next save recreates it from the current state.
				if (File.Exists(primary_save_file_path))
				{
					File.Delete(primary_save_file_path);
				}
			}
			else if ((primary_save_file_version >= SAVE_FILE_VERSION) && secondary_save_file_version < SAVE_FILE_VERSION)
			{
				if (File.Exists(secondary_save_file_path))
				{
					File.Delete(secondary_save_file_path);
				}
			}
		}
		else if (primary_save_file_version != null && secondary_save_file_version == null)
		{
			if (primary_save_file_version < SAVE_FILE_VERSION)
			{
				if (primary_save_file_version == 2)
				{
					patch_old_save_file(2, primary_save_file_path, 1);
				}
			}
		}
		else if (primary_save_file_version == null && secondary_save_file_version != null)
		{
			if (secondary_save_file_version < SAVE_FILE_VERSION)
			{
				if (secondary_save_file_version == 2)
				{
					patch_old_save_file(2, secondary_save_file_path, 1);
				}
			}
		}
	}

	private static void patch_old_save_file(int save_file_version_number, string save_file_path, uint file_counter)
	{
		if (save_file_version_number == 2)
		{
			// Read everything after version and header:
			byte[] old_data = null;
			try
			{
				using (FileStream file_reader = new FileStream(save_file_path, FileMode.Open, FileAccess.Read))
				{
					file_reader.Seek(FILE_HEADER_PLUS_VERSION_SIZE_V2, SeekOrigin.Begin);
					int data_chunk_size_in_bytes = (int)file_reader.Length - FILE_HEADER_PLUS_VERSION_SIZE_V2;
					old_data = new byte[data_chunk_size_in_bytes];
					file_reader.Read(old_data, 0, data_chunk_size_in_bytes);
				}
			}
			catch (Exception e)
			{
				Debug.LogError("Patching " + save_file_path + " from version " + save_file_version_number + " to " + SAVE_FILE_VERSION + " failed: " + e.ToString());
				return;
			}

			// Write everything after version and header:
			try
			{
				// The rewritten header uses the current encryption and compression settings, not
				// the flags from the old header, while the data bytes are copied unchanged.
				byte[] file_header = create_file_header(file_counter);

				// The v2 data is kept byte for byte behind a current-version header; only the
				// version byte and header are replaced, the payload format stays the same.
				using (FileStream file_writer = new FileStream(save_file_path, FileMode.Create))
				{
					file_writer.WriteByte(SAVE_FILE_VERSION);
					file_writer.Write(file_header, 0, file_header.Length);
					file_writer.Write(old_data, 0, old_data.Length);
				}
				Debug.Log("Patching " + save_file_path + " from version " + save_file_version_number + " to " + SAVE_FILE_VERSION + " (file_counter: " + file_counter + ") succeeded.");
			}
			catch (Exception e)
			{
				Debug.LogError("Patching " + save_file_path + " from version " + save_file_version_number + " to " + SAVE_FILE_VERSION + " failed: " + e.ToString());
			}
		}
		else
		{
			Debug.LogError("Trying to patch from unsupported version number: " + save_file_version_number + "!");
		}
	}
}
