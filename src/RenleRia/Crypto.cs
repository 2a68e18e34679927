using System;
using System.Security.Cryptography;
using System.Text;

namespace RenleRia
{
	/// <summary>
	/// The hashes and the cipher of the server protocol and the save files: MD5 in lower-case hex, a
	/// crypt-style hash for request signing and RC4.
	/// </summary>
	public class Crypto
	{
		/// <summary>
		/// The characters of a crypt salt and hash: none needs escaping in JSON or a URL.
		/// </summary>
		private const string CRYPT_CHARACTERS = "./0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
		private const int CRYPT_SALT_LENGTH = 2;
		private const int CRYPT_HASH_LENGTH = 11;

		private static readonly Random s_random = new Random();

		public static string gc_md5(string text)
		{
			byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty));
			StringBuilder hex = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash)
			{
				hex.Append(b.ToString("x2"));
			}
			return hex.ToString();
		}

		public static string generate_crypt_salt()
		{
			lock (s_random)
			{
				return new string(new char[] { CRYPT_CHARACTERS[s_random.Next(64)], CRYPT_CHARACTERS[s_random.Next(64)] });
			}
		}

		/// <summary>
		/// A 13 character hash: the first two characters of the salt, then 11 characters made from the
		/// MD5 of the salt and the keys. The keys are sorted first, so their order does not matter, and
		/// a hash passed back as the salt gives the same hash for the same keys.
		/// </summary>
		public static string gc_hash_crypt(string salt, params string[] keys)
		{
			string salt_prefix = (salt ?? string.Empty).PadRight(CRYPT_SALT_LENGTH, '.').Substring(0, CRYPT_SALT_LENGTH);
			string[] sorted = (string[])keys.Clone();
			Array.Sort(sorted, StringComparer.Ordinal);
			byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(salt_prefix + "\n" + string.Join("\n", sorted)));

			StringBuilder result = new StringBuilder(salt_prefix);
			int bits = 0;
			int bit_count = 0;
			int index = 0;
			while (result.Length < CRYPT_SALT_LENGTH + CRYPT_HASH_LENGTH)
			{
				if (bit_count < 6)
				{
					bits = (bits << 8) | hash[index++];
					bit_count += 8;
				}
				bit_count -= 6;
				result.Append(CRYPT_CHARACTERS[(bits >> bit_count) & 63]);
			}
			return result.ToString();
		}

		/// <summary>
		/// RC4 of the text's UTF-8 bytes, written as lower-case hex.
		/// </summary>
		public static string gc_rc4_encrypt(string key, string plain_text)
		{
			byte[] data = Encoding.UTF8.GetBytes(plain_text ?? string.Empty);
			gc_rc4_byte_encrypt(data, key);
			return Convert.ToHexString(data).ToLowerInvariant();
		}

		/// <summary>
		/// The reverse of gc_rc4_encrypt; null when the text is not hex.
		/// </summary>
		public static string gc_rc4_decrypt(string key, string cipher_text)
		{
			byte[] data;
			try
			{
				data = Convert.FromHexString(cipher_text ?? string.Empty);
			}
			catch (FormatException)
			{
				return null;
			}
			gc_rc4_byte_decrypt(data, key);
			return Encoding.UTF8.GetString(data);
		}

		/// <summary>
		/// Encrypts the bytes in place.
		/// </summary>
		public static void gc_rc4_byte_encrypt(byte[] data, string key)
		{
			rc4(data, key);
		}

		/// <summary>
		/// Decrypts the bytes in place; false without data or key.
		/// </summary>
		public static bool gc_rc4_byte_decrypt(byte[] data, string key)
		{
			if (data == null || string.IsNullOrEmpty(key))
			{
				return false;
			}
			rc4(data, key);
			return true;
		}

		private static void rc4(byte[] data, string key)
		{
			byte[] key_bytes = Encoding.UTF8.GetBytes(key ?? string.Empty);
			if (data == null || key_bytes.Length == 0)
			{
				return;
			}
			byte[] state = new byte[256];
			for (int i = 0; i < 256; ++i)
			{
				state[i] = (byte)i;
			}
			for (int i = 0, j = 0; i < 256; ++i)
			{
				j = (j + state[i] + key_bytes[i % key_bytes.Length]) & 255;
				byte swap = state[i];
				state[i] = state[j];
				state[j] = swap;
			}
			for (int n = 0, i = 0, j = 0; n < data.Length; ++n)
			{
				i = (i + 1) & 255;
				j = (j + state[i]) & 255;
				byte swap = state[i];
				state[i] = state[j];
				state[j] = swap;
				data[n] ^= state[(state[i] + state[j]) & 255];
			}
		}
	}
}
