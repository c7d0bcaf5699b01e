// Stand-in for the Unity 4 engine's UnityEngine.AnisotropicFiltering.
namespace UnityEngine
{
	public enum AnisotropicFiltering
	{
		Disable = 0,
		Enable = 1,
		ForceEnable = 2
	}
}
