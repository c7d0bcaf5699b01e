/*
 * Saves and restores which of five optional allied units are active, using one integer in
 * PlayerPrefs, and rebuilds the arena's unit list to match.
 */
using UnityEngine;

public class csTDOptionDialog : csDialog {

	public csSimpleTrigger[] buttons;
	public GameObject[] goUnit;

	public void save()
	{
		int buf = 0;

		// Bit i holds goUnit[i]. For example, with only units 0 and 2 active, the saved value is
		// 0b00101 = 5.
		for(int i=0;i<5;i++)
		{
			buf <<= 1;
			if (goUnit[4-i].activeSelf) buf |= 1;
		}

		PlayerPrefs.SetInt("TD",buf);
		PlayerPrefs.Save();
	}

	public void load()
	{
		int buf;
		int nCount = 0;
		buf = PlayerPrefs.GetInt("TD",0);

        // All blue tagged units are removed first, so load can run repeatedly without adding the
        // same unit twice.
        foreach (csUnitBase unit in csArena.theArena.UnitList.ToArray())
        {
            if (!unit.bRedTeam && unit.unitTag >= 0)
                csArena.theArena.UnitList.Remove(unit);
        }

		for(int i=0;i<5;i++)
		{
			bool bActive = (buf & 1)==1;
			goUnit[i].SetActive(bActive);
			buttons[i].bTrigger = bActive;

            csUnitBase unit = goUnit[i].GetComponent<csUnitBase>();
			if (bActive) 
			{
                unit.OnRevive();
				unit.enabled = true;
                csArena.theArena.UnitList.Add(unit);
			}

			buf >>= 1;
			nCount++;
		}

		// nCount is 5 after the loop, so this passes −1, and AdjustLevel then counts the tagged
		// units already in the list on top of it.
		csTDControl.theTD.AdjustLevel(nCount - 6);
	}

	public override void Start() {
		base.Start();
		load ();
	}

	public override bool OnClick(int idButton,object param)
	{
		bool bActive = ((csSimpleTrigger)param).bTrigger;

		// Button IDs start at 100. Saving and then reloading applies the new set and rescales the
		// defences.
		goUnit[idButton-100].SetActive(bActive);
		save ();
		load ();

		return true;
	}

}
