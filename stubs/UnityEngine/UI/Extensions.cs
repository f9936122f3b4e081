// Stand-in for the UnityEngine.UI.Extensions package: src only imports the namespace, so it holds no public type.
namespace UnityEngine.UI.Extensions
{
	internal static class NamespaceAnchor { }
}
