// Stand-in for UnityEngine.Assertions: Assert.IsTrue throwing AssertionException.
using System;

namespace UnityEngine.Assertions
{
	public static partial class Assert
	{
		public static void IsTrue(bool condition, string message = null)
		{
			if (!condition)
				throw new AssertionException("Assertion failed. Value was False", message);
		}
	}

	public partial class AssertionException : Exception
	{
		public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
	}
}
