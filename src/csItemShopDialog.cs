/*
 * Item shop variant that labels its tabs and shows one item group per tab by toggling the parent's
 * item widgets. Negative button ids select tabs, and all other ids go to the parent shop.
 */
using UnityEngine;

public class csItemShopDialog : csInAppShopDialog
{
	public csMsText[] tabs;
	public csSimpleTriggerGlow[] triggers;
	public int defaultTap = 0;

	int idMech;

	public static csItemShopDialog theInstance = null;

	new protected static string strDialogPrefab = "UI/pfMCDialog_ItemShop";
	new public static csDialog Create(MonoBehaviour root)
	{
		GameObject goDialog = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(strDialogPrefab));
		csDialog dlg = goDialog.GetComponent<csDialog>();
		dlg.root = root;
		return dlg;
	}

	public override void Start()
	{
		base.Start();
		theInstance = this;
		string[] strTabs = csText.get(csText.Type.INAPP_GROUPNAME).Split('/');
		for (int i = 0; i < tabs.Length; ++i)
			tabs[i].UpdateText(strTabs[i]);

		// The unit is read once at Start, so later focus changes do not refilter skins.
		idMech = (int) csGarage.theGarage.unitFocused.unitTag;
		Tab2Group(defaultTap);
	}

	public void Tab2Group(int nTab)
	{
		csItemHelper.Group[] groups = new csItemHelper.Group[] {
			csItemHelper.Group.Gold,
			csItemHelper.Group.XtraSkill,
			csItemHelper.Group.SkinTexture,
			csItemHelper.Group.Etc
		};

		bool visible;
		foreach (csItemPick current in items) {
			visible = current.info.group == groups[nTab];
			// Only skins whose id % 5 equals the unit tag remain visible.
			if (nTab == 2 && visible) // skin group
				visible = current.info.id % 5 == idMech;
			current.gameObject.SetActive(visible);
		}

		foreach (csSimpleTriggerGlow current in triggers)
			current.bTrigger = false;

		// nTab must lie within the four groups and within triggers.
		triggers[nTab].bTrigger = true;

		view.SetDirty();
	}

	public override bool OnClick(int idButton, object param)
	{
		if (idButton < 0) {
			// -1 selects tab 0 and -4 selects tab 3.
			Tab2Group(-idButton-1);
			return true;
		}

		return base.OnClick(idButton, param);
	}
}
