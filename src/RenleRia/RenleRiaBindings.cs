using UnityEngine;

namespace RenleRia
{
	/// <summary>
	/// The native side of the library: device ids, the speed test and where its messages go.
	/// </summary>
	public class RenleRiaBindings
	{
		private const string JAVA_CLASS = "com.dalratec.renleria.RenleRia";

		private static AndroidJavaClass s_java_object;

		public static AndroidJavaClass JavaObject
		{
			get
			{
				if (s_java_object == null)
				{
					s_java_object = new AndroidJavaClass(JAVA_CLASS);
				}
				return s_java_object;
			}
		}
	}
}
