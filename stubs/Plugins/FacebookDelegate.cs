// Stand-in for the Facebook Unity SDK's Facebook.FacebookDelegate.
namespace Facebook
{
	public delegate void FacebookDelegate(FBResult result);
}
