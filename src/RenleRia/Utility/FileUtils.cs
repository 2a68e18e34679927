using System;
using System.IO;
using System.Text;

namespace RenleRia.Utility
{
	using File = System.IO.File;
	public class FileUtils
	{
		// the suffix used for writing new data
		protected const string TEMP_SUFFIX = "_temp";
		
		// the suffix used while moving old copy
		protected const string MOVE_SUFFIX = "_old";
		
		public FileUtils()
		{
		}
		
		/// this takes param path_to_file. it will write the specified byte array to the file, atomically 
		/// (while the file is being written, the contents currently in the file remain unaffected - the 
		/// transition is atomic)
		public static bool safe_save(string path_to_file, byte[] data) {
			bool file_existed = false;
			bool error = false;
			string temp_file = string.Empty;
			string move_file = string.Empty;
			
			try {
				if(File.Exists(path_to_file)) {
					file_existed = true;
					temp_file = Path.GetDirectoryName(path_to_file);
					temp_file = Path.Combine(temp_file, Path.GetFileNameWithoutExtension(path_to_file));
					move_file = temp_file + MOVE_SUFFIX + Path.GetExtension(path_to_file);
					temp_file = temp_file + TEMP_SUFFIX + Path.GetExtension(path_to_file);
					// Removes any leftover _old copy from an earlier failed save, because
					// File.Move fails if the target exists.
					File.Delete(move_file);
				} else {
					// With no existing file, data is written straight to the target and the later
					// Move of the file onto itself is harmless.
					temp_file = path_to_file;
				}
				File.WriteAllBytes(temp_file, data);
				
 			} catch (System.Exception) {
				// if we couldn't write the file, nothing else matters
				// we do not touch the original copy
				// we just report a save failure and return
				return false;
			}
			try {
				// move the original out of the way
				if(file_existed) {
					File.Move(path_to_file, move_file);
				}
				// move the new one into the place of the original
				File.Move(temp_file, path_to_file);
			} catch (System.Exception) {
				// do not delete the new file if this did not work completely
				error = true;
			}
			
			try {
				// can finally delete the old one
				if(file_existed) {
					// When the swap failed, the original is moved back from the _old copy and the
					// save returns false.
					if(error) {
						// if there was an error restore
						File.Move(move_file, path_to_file);
					} else {
						// if we are good delete
						File.Delete(move_file);						
					}
				}
			} catch (System.Exception) {
				// if we can't restore or delete the old copy, report a failure
				return false;
			}
			
			return !error;
		}
		
		/// <summary>
		/// The string is stored as UTF-8 bytes.
		/// </summary>
		public static bool safe_save(string path_to_file, string data) {
			byte[] byte_data = Encoding.UTF8.GetBytes(data);
			return safe_save(path_to_file, byte_data);
		}
		
	}
}
