using UnityEngine;

public class csCreditPage : csMobileHelper
{
	public csMsText msCredit;

	// Use this for initialization
	public void Awake()
	{
		// Shows version name, build code and market id, e.g. "build 57,m201".
		msCredit.UpdateText("v " + csGameHelper.VERSION_NAME + "\nbuild " + csGameHelper.VERSION_CODE + ",m" + csGameHelper.MARKET + "\nCopyright(c)2014 ElroRo,Inc.");
	}
}
