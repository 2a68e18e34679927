// Stand-in for the maker's Java load-test plugin com.dalratec.GCLoadTestHandler (not the plugin): the
// game's "finished loading" signal is recorded (JavaCalls) and logged.
using UnityEngine;

namespace com.dalratec
{
	[JavaClass("com.dalratec.GCLoadTestHandler")]
	internal static class GCLoadTestHandler
	{
		internal static void finished_loading()
		{
			JavaCalls.record("com.dalratec.GCLoadTestHandler", "finished_loading");
		}
	}
}
