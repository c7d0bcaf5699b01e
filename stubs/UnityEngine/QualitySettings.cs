// Stand-in for the Unity 4 engine's UnityEngine.QualitySettings: keeps the values set.
namespace UnityEngine
{
	public static class QualitySettings
	{
		static int level;

		public static int masterTextureLimit { get; set; }
		public static int antiAliasing { get; set; }
		public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;

		public static int GetQualityLevel()
		{
			return level;
		}

		public static void SetQualityLevel(int index)
		{
			level = index;
		}
	}
}
