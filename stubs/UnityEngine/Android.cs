// Stand-in for the Unity engine's bridge to the device's Java side. Only the activity
// (UnityPlayer.currentActivity) is there; its methods answer from Engine.JavaMethods, which the
// host fills, and an unset method throws as a missing Java method does.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		public T Call<T>(string methodName, params object[] args)
		{
			Func<object[], string> method;
			if (!Engine.JavaMethods.TryGetValue(methodName, out method))
			{
				throw new Exception("java.lang.NoSuchMethodError: no method with name='" + methodName + "'");
			}
			return (T)(object)method(args);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		readonly string className;

		public AndroidJavaClass(string className)
		{
			this.className = className;
		}

		public T GetStatic<T>(string fieldName)
		{
			if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
			{
				return (T)(object)new AndroidJavaObject();
			}
			throw new Exception("java.lang.NoSuchFieldError: " + className + "." + fieldName);
		}
	}
}
