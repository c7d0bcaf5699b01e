/*
 * Lets the player pick an owned unit, an extra skill and up to two regular skills, and saves the
 * choice as one packed avatar value. Start loads the owned units and extra skills, adds a "none"
 * extra at index 0, and selects the unit from the previous avatar. Update rebuilds the view
 * whenever bDirty is set. ResetSkill creates six toggle buttons, whose clicks come back through
 * OnClick as ids from 1000. On OK, MakeParam packs the choice, which is sent either through an
 * extra-skill request with ResultCallBack or directly to ChangeAvatar.
 */
using UnityEngine;
using System.Collections.Generic;

public class csMechChangeDialog : csDialog
{
    public Transform rootSkill;
    public Transform iconXtra;
    public Transform iconMech;

    public List<ShopItem> xtraSkills;
    public List<ShopItem> Mechs;

    private int nMechOrder = 0;
    private int nXtraOrder = 0;
    private int nAvatar;
	private int nOldAvatar;
    public Object pfSkill;

    private int idLastMech = -1;

    protected static string strDialogPrefab = "UI/pfMCDialog_Change";
    private bool bDirty = true;
    /// <summary>
    /// Current selection: slots 0 and 1 hold the two regular skills and slot 2 the extra skill
    /// type; 0 means empty.
    /// </summary>
    private int[] typeAux = new int[3];
    /// <summary>
    /// Skill toggle buttons, created on first use by ResetSkill and reused afterwards.
    /// </summary>
    private csSimpleTrigger[] trigger = new csSimpleTrigger[6];

    public static csDialog Create(MonoBehaviour root, int nOldAvatar)
    {
		GameObject go = (GameObject)Instantiate(Resources.Load(strDialogPrefab));
        csMechChangeDialog theDlg = go.GetComponent<csMechChangeDialog>();

        theDlg.root = root;
		theDlg.nOldAvatar = nOldAvatar;

        return theDlg;
    }

    public override void Start()
    {
        base.Start();

		Mechs = csItemHelper.GetGroupFromHaving(csItemHelper.Group.Unit, false);
		xtraSkills = csItemHelper.GetGroupFromHaving(csItemHelper.Group.XtraSkill, false);
        // The added entry's id equals the group base, so its type works out to 0, the "none"
        // choice.
        xtraSkills.Insert(0, new ShopItem((int)csItemHelper.Group.XtraSkill,0,0,true));

		// The unit sits in the top byte of the avatar; if no owned unit matches, the first one
		// stays selected.
		int unit = nOldAvatar >> 24;
		for(int i=0; i<Mechs.Count; i++)
			if(Mechs[i].id == unit)
				nMechOrder = i;

        GetUnitsParam();
        ResetXtra();
    }

    public void Update()
    {
        if(bDirty)
        {
            // Each dirty pass reloads typeAux from the unit's stored parameter, and UpdateText
            // then replaces slot 2 with the extra skill being shown.
            GetUnitsParam();
            UpdateText();
			bDirty = false;
        }

        // The dialog destroys itself as soon as the waiting room stops allowing changes.
        if(csWaitingRoom.theWaitRoom != null && !csWaitingRoom.theWaitRoom.IsUpdateAllowed())
            Destroy(gameObject);
    }

    private void ResetXtra()
    {
		// Picks the entry whose type equals typeAux[2]; with no match, the previous index is kept.
		for(int i=0; i<xtraSkills.Count; i++)
            if(xtraSkills[i].id - (int)csItemHelper.Group.XtraSkill == typeAux[2])
				nXtraOrder = i;
    }

	private void UpdateText()
	{
		int unit = Mechs[nMechOrder].id;

		msTitle.UpdateText(csGarage.theGarage.GetName((csUnitBase.Type)Mechs[nMechOrder].id));
		iconMech.renderer.material.mainTexture = csPlayerInfo.GetIcon(unit+3);

		if(xtraSkills == null || xtraSkills.Count == 0)
		{
			msMsg.UpdateText(string.Empty);
			iconXtra.renderer.material.mainTexture = (Texture)csControl.texSkills[0];
			return;
		}
		
		ShopItem item = xtraSkills[nXtraOrder];
		int type = item.id - (int)csItemHelper.Group.XtraSkill;
		
		iconXtra.renderer.material.mainTexture = (Texture)csControl.texSkills[type];
		
		// Non-empty entries show their stock count, plus an installed mark when that skill is
		// already fitted.
		string strDesc = type == 0 ? string.Empty : csText.get(csText.Type.GARAGE_STOCK)+":"+item.nParam;
		if(type > 0 && typeAux[2] == type)
			strDesc += "\n["+csText.get(csText.Type.GARAGE_INSTALLED)+"]";

		msMsg.UpdateText(strDesc);

		// An entry with no stock that is not the fitted one is recorded as none, so it is shown
		// but not selected.
		if(item.nParam == 0 && typeAux[2]!=type)
            type = 0;

        typeAux[2] = type;
		ResetSkill();
    }

    private void ResetSkill()
    {
        int unit = Mechs[nMechOrder].id;
        Vector3 org = rootSkill.localPosition;
        // Two slots open plus one per five levels, capped at six: level 7 gives 3, and level 20 or
        // above gives 6.
        int maxSlot = Mathf.Clamp(2+(int)(csItemHelper.GetLevel((csUnitBase.Type)unit)/5f),2,6);
		
        for(int i=0; i<6; i++)
        {
            if(trigger[i] == null)
            {
                // Buttons form a two-column grid below rootSkill, with column x at -0.6 or 0.75
                // and rows 1.35 apart.
                GameObject go = (GameObject)Instantiate(pfSkill,
				                                org+new Vector3((i%2)*1.35f-0.6f,-(i/2)*1.35f,0f),
                                                Quaternion.identity);
                trigger[i] = go.GetComponent<csSimpleTriggerGlow>();
                trigger[i].handler = this;
                go.transform.parent = rootSkill;
            }
            int id = (int)csGarage.AvailSkills[unit,i];
            // The 1000 offset routes clicks to OnClick's default branch, which subtracts it again.
            trigger[i].id = id + 1000;
            if(i<maxSlot && csGame.theGame.IsAvailSkill(unit,i))
            {
                trigger[i].bEnable = true;
                trigger[i].renderer.material.mainTexture = (Texture)csControl.texSkills[id];
            }
            else
            {
                trigger[i].bEnable = false;
                trigger[i].renderer.material.mainTexture = (Texture)csControl.texSkills[0];
            }
            // Assigning bTrigger also refreshes the button's glow.
            trigger[i].bTrigger = (typeAux[0] == id ||
                                   typeAux[1] == id);
        }
    }

    /// <summary>
    /// Runs after the button has already flipped its state. Turning on a third skill leaves three
    /// buttons lit, so both slots and their buttons are cleared and the new skill takes slot 0;
    /// with slots [5,7], choosing 9 leaves [9,0]. Turning a skill off empties whichever slot holds
    /// it.
    /// </summary>
    private void OnUpdateSkill(int newSkill, bool bOn)
    {
        int cnt = 0;
		if(bOn)
        {
            for(int i=0; i<6; i++)
                if(trigger[i].bTrigger)
                    cnt++;
            if(cnt > 2)
            {
                ClearSlot(0);
                ClearSlot(1);
            }

			for(int i=0; i<2; i++)
				if(typeAux[i] == 0)
				{
					typeAux[i] = newSkill;
					break;
				}

		}
		else
		{
			for(int i=0; i<2; i++)
                if(typeAux[i] == newSkill)
                    typeAux[i] = 0;
		}
    }

	private void ClearSlot(int nSlot)
	{
		int idClear = typeAux[nSlot];
		for(int j=0; j<6; j++)
            if(trigger[j].id == idClear+1000)
                trigger[j].bTrigger = false;
		typeAux[nSlot] = 0;
    }

    /// <summary>
    /// Receives the extra-skill result: a negative id clears the extra skill, and otherwise the
    /// group base is subtracted to get the type. It then saves the avatar with that type, passing
    /// no callback, and forwards OK to the base dialog.
    /// </summary>
    private void ResultCallBack(int idItem)
    {
        if(idItem >= 0)	typeAux[2] = idItem - (int)csItemHelper.Group.XtraSkill;
        else			typeAux[2] = 0;
        bDirty = true;

        csGame.theGame.ShowWait(false);
        enabled = true;
        
        csGame.theGame.ChangeAvatar(MakeParam(),null);
        csGame.net.UpdateMyChange(csGame.my.idTeam);

        base.OnClick(0,null);
    }
	
	public bool GetUnitsParam()
	{
        int unit = Mechs[nMechOrder].id;

        ShopItem item = csItemHelper.GetItem(unit);

        if(item != null)
        {
            // The unit goes in the top byte and the stored parameter fills the lower three, which
            // are unpacked into the slots below.
            nAvatar = (unit << 24) | item.nParam;

            typeAux[0] = nAvatar & 0xff;
            typeAux[1] = (nAvatar>>8)&0xff;
            typeAux[2] = (nAvatar>>16)&0xff;

			// ResetXtra runs only when the unit changes, so cycling extras on one unit keeps
			// nXtraOrder.
			if(idLastMech != unit)
            {
				idLastMech = unit;
				ResetXtra();
			}
            return true;
        }

		return false;
	}

    private int MakeParam()
    {
		int unit = Mechs[nMechOrder].id;

        // Example: unit 3 with slots [5,7,2] gives 0x03000000 | 0x05 | 0x0700 | 0x020000 =
        // 0x03020705.
        nAvatar = unit<<24;
		nAvatar |= (typeAux[0] & 0xff) | ((typeAux[1] & 0xff) << 8) | ((typeAux[2]&0xff) << 16);
        return nAvatar;
    }

    public override bool OnClick(int idButton, object param)
    {
        switch(idButton)
        {
        case 0:  // OK button
			// An unchanged or locked choice goes to the base handling through 999 instead of being
			// sent.
			if(nOldAvatar == MakeParam() || (csWaitingRoom.theWaitRoom != null && !csWaitingRoom.theWaitRoom.IsUpdateAllowed()))
			{
				OnClick(999,param);
                return false;
			}
			
			// Update stays off until the reply arrives, so no rebuild or self-destroy happens
			// while waiting.
			enabled = false;
			csGame.theGame.ShowWait(true);
            
			// Entries with stock, and the "none" entry, go through the extra-skill request; all
			// others save the avatar directly.
			if(xtraSkills != null && xtraSkills.Count > nXtraOrder)
			if(xtraSkills[nXtraOrder].nParam > 0 ||
			   xtraSkills[nXtraOrder].id == (int)csItemHelper.Group.XtraSkill)
			{
				csGame.theGame.RequestXtraUpdate(xtraSkills[nXtraOrder].id,MakeParam(),ResultCallBack);
                break;
			}

            csGame.theGame.ChangeAvatar(MakeParam(),
             delegate(int result) {
                    enabled = true;
                    csGame.theGame.ShowWait(false);
					csGame.net.UpdateMyChange(csGame.my.idTeam);
                    base.OnClick(0,param);
             });
            break;

        // Previous and next buttons wrap around; the return value is true only when there is more
        // than one entry to move between.
        case 100:    // side weapon  <
			if(nXtraOrder > 0)	nXtraOrder--;
			else				nXtraOrder = Mathf.Max(0,xtraSkills.Count-1);
            bDirty = true;
            return xtraSkills.Count>1;
        
        case 101:
			if(nXtraOrder < xtraSkills.Count-1)	nXtraOrder++;
            else                				nXtraOrder = 0;
            bDirty = true;
            return xtraSkills.Count>1;
        
        case 102:   // unit
       		if(nMechOrder > 0)	nMechOrder--;
			else				nMechOrder = Mathf.Max(0,Mechs.Count-1);
            bDirty = true;
            return Mechs.Count>1;
        
        case 103:
			if(nMechOrder < Mechs.Count-1)	nMechOrder++;
            else                			nMechOrder = 0;
            bDirty = true;
            return Mechs.Count>1;

        case 999:
            return base.OnClick(idButton, param);
		
		default:
			// param is the clicked toggle, whose bTrigger has already been flipped.
			if(idButton >= 1000 && idButton < 1100)
				OnUpdateSkill(idButton-1000,((csSimpleTrigger)param).bTrigger);
			break;
        }

        return true;
    }
}
