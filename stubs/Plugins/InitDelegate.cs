// Stand-in for the Facebook Unity SDK's Facebook.InitDelegate.
namespace Facebook
{
	public delegate void InitDelegate();
}
