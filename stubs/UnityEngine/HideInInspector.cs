// Stand-in for the Unity 4 engine's UnityEngine.HideInInspector attribute.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}
}
