// Stand-in only (not a Java class): the record of the calls the game made to the stand-ins of the
// maker's and vendors' Java plugins (stubs/Java), so a test can see them; each is also logged.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class JavaCalls
{
	private static readonly List<string> s_recorded = new List<string>();

	/// <summary>
	/// Stand-in only: the recorded Java calls, oldest first, as "java.class.Name.method(arg, arg)".
	/// </summary>
	public static List<string> recorded { get { return s_recorded; } }

	internal static void record(string java_class, string method, params object[] args)
	{
		string call = java_class + "." + method + "(" + string.Join(", ", args.Select(arg => arg == null ? "null" : arg.ToString())) + ")";
		s_recorded.Add(call);
		Debug.Log("Java " + call);
	}
}
