// Stand-in for the Facebook Unity SDK's Facebook.HideUnityDelegate.
namespace Facebook
{
	public delegate void HideUnityDelegate(bool isUnityShown);
}
