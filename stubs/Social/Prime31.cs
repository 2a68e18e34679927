// Stand-in for the shared types of the Prime31 social plugins (not the vendor's code): the HTTP verb
// of a graph request and the error the Facebook events carry. It also makes the namespaces P31 and
// P31RestKit exist, which the game only imports.
namespace Prime31
{
	public enum HTTPVerb
	{
		GET
	}

	public class P31Error
	{
		public string message;

		internal P31Error(string message) { this.message = message; }
	}
}

namespace P31
{
	/// <summary>
	/// Stand-in only: `using P31;` needs the namespace to exist, and a namespace exists only with a type
	/// in it. The game uses nothing from it.
	/// </summary>
	internal static class NamespaceMarker
	{
	}
}

namespace P31RestKit
{
	/// <summary>
	/// Stand-in only: `using P31RestKit;` needs the namespace to exist, and a namespace exists only with
	/// a type in it. The game uses nothing from it.
	/// </summary>
	internal static class NamespaceMarker
	{
	}
}
