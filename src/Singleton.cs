// Generic lazily created single instance of a class
public abstract class Singleton<SingletonClass> where SingletonClass : class, new()
{
		private static SingletonClass s_instance;

		static Singleton ()
		{
		}

		protected internal Singleton ()
		{
		}

		private Singleton (Singleton<SingletonClass> copy_object)
		{
		}

		/// <summary>
		/// Builds SingletonClass with its parameterless constructor on the first read, then returns
		/// that same object on every later read.
		/// </summary>
		public static SingletonClass Instance {
				get {
						if (s_instance == null) {
								s_instance = new SingletonClass ();
						}
						return s_instance;
				}
		}
}
