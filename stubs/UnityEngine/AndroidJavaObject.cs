// Stand-in for the Unity 4 engine's UnityEngine.AndroidJavaObject: there is no Android host here, so making one throws, as the code's try/catch off-device paths expect.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		public AndroidJavaObject(string className, params object[] args)
		{
			throw new Exception("No Android host here: " + className);
		}

		public void Call(string methodName, params object[] args)
		{
			throw new Exception("No Android host here: " + methodName);
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			throw new Exception("No Android host here: " + methodName);
		}

		public void CallStatic(string methodName, params object[] args)
		{
			throw new Exception("No Android host here: " + methodName);
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			throw new Exception("No Android host here: " + methodName);
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			throw new Exception("No Android host here: " + fieldName);
		}

		public void SetStatic<FieldType>(string fieldName, FieldType val)
		{
			throw new Exception("No Android host here: " + fieldName);
		}
	}
}
