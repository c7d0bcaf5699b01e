// Stand-in for the Unity 4 engine's UnityEngine.SystemInfo.
using System;

namespace UnityEngine
{
	public static class SystemInfo
	{
		// A stable id of this machine, as the engine gives one per device.
		public static string deviceUniqueIdentifier
		{
			get { return Environment.MachineName; }
		}
	}
}
