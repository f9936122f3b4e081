// Stand-in for UnityEngine.Assertions: src only imports the namespace, so it holds just an empty Assert.

namespace UnityEngine.Assertions
{
	public static partial class Assert
	{
	}
}
