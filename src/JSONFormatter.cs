/*
 * Pretty-prints a JSON string in one pass. Outside strings, opening brackets and commas start a
 * new line indented four spaces per depth, closing brackets go on their own line one level
 * shallower, colons gain a trailing space, and spaces, tabs and newlines are dropped. Inside
 * strings every character is copied unchanged. Repeat builds the indentation.
 */
using System.Text;

public static class JSONFormatter
{
	public static string format(string json)
	{
		int indent_level = 0;
		bool in_string = false;
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < json.Length; i++) {
			char c = json [i];
			switch (c) {
			case '[':
			case '{':
				if (!in_string) {
					// Example: {"a":1} becomes "{", a newline and four spaces, "a": 1, a newline,
					// then "}".
					stringBuilder.Append(c + "\n" + "    ".Repeat(indent_level + 1));
					indent_level++;
				} else {
					stringBuilder.Append(c);
				}
				break;
			case ']':
			case '}':
				if (!in_string) {
					// Depth drops before the newline is written, so the closing bracket lines up
					// with the line holding its opening one.
					indent_level--;
					stringBuilder.Append("\n" + "    ".Repeat(indent_level) + c);
				} else {
					stringBuilder.Append(c);
				}
				break;
			case ',':
				if (!in_string) {
					stringBuilder.Append(",\n" + "    ".Repeat(indent_level));
				} else {
					stringBuilder.Append(c);
				}
				break;
			case ':':
				if (!in_string) {
					stringBuilder.Append(": ");
				} else {
					stringBuilder.Append(c);
				}
				break;
			case ' ':
			case '\t':
			case '\n':
				if (in_string) {
					stringBuilder.Append(c);
				}
				break;
			// A quote only toggles the in-string flag when an even number of backslashes comes
			// before it. A quote at index 0 never toggles the flag.
			case '"':
				int backslashes = 0;
				while (backslashes < i && json [i - 1 - backslashes] == '\\') {
					backslashes++;
				}
				if (i > 0 && backslashes % 2 == 0) {
					in_string = !in_string;
				}
				stringBuilder.Append(c);
				break;
			default:
				stringBuilder.Append(c);
				break;
			}
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Appends str count times, so a count of 0 gives an empty string; a null or empty str is
	/// returned unchanged.
	/// </summary>
	public static string Repeat(this string str, int count)
	{
		if (string.IsNullOrEmpty(str)) {
			return str;
		}
		StringBuilder stringBuilder = new StringBuilder(str.Length * count);
		for (int i = 0; i < count; i++) {
			stringBuilder.Append(str);
		}
		return stringBuilder.ToString();
	}
}
