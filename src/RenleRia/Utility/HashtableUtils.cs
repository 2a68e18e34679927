using System;
using System.Collections;
using System.Text;
using UnityEngine;

namespace RenleRia.Utility
{
	public class HashtableUtils {
		public HashtableUtils ()
		{
		}

		/// <summary>
		/// params: 
		///  Hashtable - the table to be printed
		/// returns
		///  String: The whole Hashtable
		///
		/// Debug/Error utility.  This will print out a Hashtable in JSON format.
		/// </summary>
		/// <returns>
		/// The print_hashtable.
		/// </returns>
		/// <param name='table'>
		/// Table.
		/// </param>
		public static String print_hashtable(Hashtable table, StringBuilder text_object = null) {
			bool return_value = false;
			// The outer call owns the builder and returns the text; nested calls append to it and
			// return null.
			if(text_object == null) {
				text_object = new StringBuilder("HashTable contents: {");
				return_value = true;
			}
			foreach(DictionaryEntry entry in table) {
				if(entry.Value is Hashtable ) {
					text_object.Append(entry.Key.ToString() + " : " + "{");
					print_hashtable((Hashtable) entry.Value, text_object);
				} else {
					text_object.Append(entry.Key.ToString() + " : " + (entry.Value == null ? "(null)" : entry.Value.ToString()) + "\n");
				}

			}
			text_object.Append("}");
			if(return_value) {
				return text_object.ToString();
			} else {
				// Nested tables are closed with a comma so the next entry follows on the same
				// line.
				text_object.Append(", ");
			}
			return null;
		}

		/// <summary>
		/// Returns the keys string array.
		/// </summary>
		/// <returns>
		/// The keys string array.
		/// </returns>
		/// <param name='table'>
		/// Table.
		/// </param>
		public static String[] get_keys_string_array(Hashtable table) {
			// The array is sized from the key count, so it exactly fills with one entry per key.
			String[] ret = new String[table.Keys.Count];
			int counter=0;
			foreach(DictionaryEntry entry in table) {
				ret[counter++] = entry.Key.ToString();
			}
			return ret;
		}

	}
}
