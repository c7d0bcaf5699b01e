/*
 * Toggle page for music, effects, vibration, keep-running mode and invitation blocking. A click
 * writes the flag, applies any side effect and persists all five flags to PlayerPrefs. Update then
 * redraws the toggles from the flags whenever bDirty is set. The static save and load let other
 * code persist and restore the same keys.
 */
using UnityEngine;

public class csGeneralPage : csMobileHelper
{
	public csSimpleTrigger[] buttons;

	bool bDirty = true;

	/// <summary>
	/// Captured when the page is created, so that OnDestroy can tell whether invitation blocking
	/// changed while the page was open.
	/// </summary>
	bool bLastBI = csGame.bBlockInvitation;

	public override void Start()
	{
		base.Start();

		// The fifth toggle, invitation blocking, is hidden when nRevision is below 3.
		if(csGame.nRevision < 3) buttons[4].gameObject.SetActive(false);
	}

	public void Update()
	{
		if(bDirty)
		{
			bDirty = false;
			buttons[0].bTrigger = bMusic;
			buttons[1].bTrigger = bEffect;
			buttons[2].bTrigger = bVibration;
			buttons[3].bTrigger = csGame.bDontStopMode;
			buttons[4].bTrigger = csGame.bBlockInvitation;
		}
	}

	public static void save()
	{
		PlayerPrefs.SetInt("Music", bMusic ? 1:0);
		PlayerPrefs.SetInt("Effect", bEffect ? 1:0);
		PlayerPrefs.SetInt("Vibration", bVibration ? 1:0);
		PlayerPrefs.SetInt("DontStopMode", csGame.bDontStopMode ? 1:0);

		PlayerPrefs.SetInt("BlockInvitation", csGame.bBlockInvitation ? 1:0);
		PlayerPrefs.Save();
	}

	public static void load()
	{
		// Defaults when a key is absent: music and effects on, vibration off, keep-running on,
		// invitations allowed.
		bMusic = PlayerPrefs.GetInt("Music", 1) == 1;
		bEffect = PlayerPrefs.GetInt("Effect", 1) == 1;
		bVibration = PlayerPrefs.GetInt("Vibration", 0) == 1;
		csGame.bDontStopMode = PlayerPrefs.GetInt("DontStopMode", 1) == 1;
		csGame.bBlockInvitation = PlayerPrefs.GetInt("BlockInvitation", 0) == 1;
	}
	
	public void OnDestroy()
	{
		if(bLastBI != csGame.bBlockInvitation)
		{
			csGame.theGame.ShowWait(true);
		}
		csGame.theGame.UpdateBlockInvitation(
			(int error)=>
			{
				csGame.theGame.ShowWait(false);
			});
	
	}

	public override bool OnClick(int idButton, object param)
	{
		switch(idButton)
		{
		case 100:
			bMusic = ((csSimpleTrigger)param).bTrigger;
			if(bMusic)	csGame.resumeBGM();
			else		csGame.pauseBGM();
			save();
			break;

		case 101:
			bEffect = ((csSimpleTrigger)param).bTrigger;
			save();
			break;

		case 102:
			bVibration = ((csSimpleTrigger)param).bTrigger;
			if(bVibration) csGameHelper.doVibration(1000);
			save();
			break;

		case 104:
			csGame.bDontStopMode = ((csSimpleTrigger)param).bTrigger;
			save();
			break;

		case 105:
			{
				csGame.bBlockInvitation = ((csSimpleTrigger)param).bTrigger;
				// Notifications are enabled exactly when invitations are not blocked.
				csGameHelper.EnableNotification(!csGame.bBlockInvitation);
				save();
			}
			break;
		}
		bDirty = true;
		return true;
	}
}
