// Stand-in for the Unity engine's Android bridge (AndroidJavaObject, AndroidJavaClass: UnityEngine): this is
// not Android, so there is no Java side; objects are plain holders of their class name and every call or
// field read returns the default value.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		internal readonly string className;

		public AndroidJavaObject (string className, params object[] args)
		{
			this.className = className;
		}

		public ReturnType Call<ReturnType> (string methodName, params object[] args)
		{
			return default (ReturnType);
		}

		public FieldType Get<FieldType> (string fieldName)
		{
			return default (FieldType);
		}

		public void CallStatic (string methodName, params object[] args)
		{
		}

		public FieldType GetStatic<FieldType> (string fieldName)
		{
			return default (FieldType);
		}

		public void Dispose ()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass (string className) : base (className)
		{
		}
	}
}
