// Stand-in for small parts of the Unity engine: UnityException (UnityEngine), AmbientMode
// (UnityEngine.Rendering), and the namespaces UnityEngine.Assertions and UnityEngine.Internal, which the game
// imports without using a type of them.
using System;

namespace UnityEngine
{
	public class UnityException : Exception
	{
		public UnityException ()
		{
		}

		public UnityException (string message) : base (message)
		{
		}

		public UnityException (string message, Exception innerException) : base (message, innerException)
		{
		}
	}
}

namespace UnityEngine.Rendering
{
	public enum AmbientMode
	{
		Skybox = 0,
		Trilight = 1,
		Flat = 3,
		Custom = 4
	}
}

namespace UnityEngine.Assertions
{
	internal static class Assert
	{
	}
}

namespace UnityEngine.Internal
{
	[AttributeUsage (AttributeTargets.Method | AttributeTargets.Parameter)]
	internal sealed class ExcludeFromDocsAttribute : Attribute
	{
	}
}
