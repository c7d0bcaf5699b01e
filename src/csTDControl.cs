/*
 * Runs a numbered tutorial lesson sequence on the arena, which the help dialogs and the option
 * dialog call into. Progress moves to the next lesson, sets up the units, and sends the player's
 * unit along a loaded track. Update then watches for each lesson's condition and opens a help
 * dialog. Opening a dialog disables this component, so Update stops until Progress or CancelLesson
 * turns it back on. AdjustLevel scales the defences of Home and Turret units to the number of
 * tagged units, and Pause switches every unit and the player control together.
 */
using UnityEngine;

public class csTDControl : MonoBehaviour {

	public static csTDControl theTD = null;
    public int nLesson = -1;
    private Vector3[] Track = null;

	void Start () {
		theTD = this;
		Pause (true);
        // Track holds the waypoints that MoveTo indexes by lesson number, so it needs an entry for
        // each lesson up to 6.
        Track = csArena.theArena.LoadTrack("Track TD");
        csGame.theGame.UpdateLocation(csGame.Location.Playing);
	}

    private float fOldModifier = 1f;
	void Update () {
        csArena.theArena.myControl.ManualNavigation();
        if (nLesson >= 0)
        {
            switch (nLesson)
            {
                case 6:
                    // In lesson 6 the help appears when the player dies, and in lesson 7 it
                    // appears once the player is alive again.
                    if (csArena.theArena.myUnit.health_point <= 0f)
                        CreateHelpDialog(csText.Type.TD_DEATH);
                    break;
                case 7:
                    if (csArena.theArena.myUnit.health_point > 0f)
                        CreateHelpDialog(csText.Type.TD_COMBAT);
                    break;
                case 8:
                    // Reaching the goal in lesson 8 ends the game with the completion help, but
                    // only for players below level 2. Other players fall through to the general
                    // score check.
                    if (csArena.theArena.nRedScore >= csArena.theArena.nGoalScore && csGame.my.Level() < 2)
                    {
                        Pause(true);
                        csArena.theArena.ShutDownGame();
                        CreateHelpDialog(csText.Type.TD_COMPLETE);
                        return;
                    }
                    break;
                default:
                    // Lessons without their own rule map onto consecutive help types, so lesson 2
                    // shows TD_WELCOME + 2. The help types must keep that order.
                    if (!csArena.theArena.myControl.bAutoEngaged)
                        CreateHelpDialog(csText.Type.TD_WELCOME + nLesson);
                    break;
            }
        }

        // Either team reaching the goal ends any lesson. nLesson is set to 9, so the next Progress
        // call goes to 10 and returns to the level screen.
        if (csArena.theArena.nRedScore >= csArena.theArena.nGoalScore || csArena.theArena.nBlueScore >= csArena.theArena.nGoalScore)
        {
            nLesson = 9;
            Pause(true);
            csArena.theArena.ShutDownGame();
            CreateHelpDialog(csText.Type.TD_TRAINMORE);
        }
	}

    public void OnSomeoneDead(csUnitBase unit, int byRID)
    {
        // During lesson 6 the player's own death is not passed to the arena, which leaves the
        // death for that lesson to handle.
        if (unit.RID == csGame.my.RID && nLesson == 6)
            return;

        // Blue units with a non-negative tag are kept out of the arena's death handling.
        if (!unit.bRedTeam && unit.unitTag >= 0)
            return;

        csArena.theArena.OnSomeoneDead(unit, byRID);
    }

    private void CreateHelpDialog(csText.Type type)
    {
        csArena.theArena.myUnit.Stop();
        csArena.theArena.unitCam.targetThrough = null;
        csHelpDialog dlg = csHelpDialog.Create(null);
        dlg.typeHelp = type;

        Vector3 pos = csArena.theArena.myUnit.posCenter;
        pos.y = csArena.theArena.unitCam.height;
        dlg.transform.position = pos;
        csSimpleLookAt lookAt = dlg.GetComponent<csSimpleLookAt>();
        lookAt.camLookAt = csArena.theArena.unitCam.GetCamera();
        // The dialog sits above the player's unit at the camera height, and its zoom rate is
        // scaled to the camera distance.
        lookAt.fZoomRate = -5f / csArena.theArena.unitCam.distance;
        enabled = false;
        csArena.theArena.unitCam.rotateMode = true;
    }

    public void AdjustLevel(int nCount = 0)
    {
        float newModifier = 1f;
        foreach (csUnitBase unit in csArena.theArena.UnitList)
            if (unit.unitTag >= 0)
                nCount++;
        // The modifier is divided by the factor already applied, so the total always equals
        // max(0.1, 0.08n + 0.2). For example, 8 units give 0.84. If a later call has 3 units, the
        // target is 0.44, so the values are scaled again by 0.44/0.84 ≈ 0.52.
        newModifier = Mathf.Max(0.1f, nCount*0.08f+0.2f) / fOldModifier;
        fOldModifier *= newModifier;

        foreach (csUnitBase unit in csArena.theArena.UnitList)
            if (unit.unitTag == csUnitBase.Type.Home || unit.unitTag == csUnitBase.Type.Turret)
            {
                unit.armor *= newModifier;
                unit.org_AP *= newModifier;
                unit.armor_durability *= newModifier;
            }
    }

	public void Pause(bool bPause)
	{
		foreach(csUnitBase unit in csArena.theArena.UnitList)
				unit.enabled = !bPause;


		csArena.theArena.myControl.enabled = !bPause;
	}

	void HomeActivate()
	{
		foreach (csUnitBase unit in csArena.theArena.UnitList)
			if (unit.unitTag == csUnitBase.Type.Home)
				unit.enabled = true;
	}

	public void CancelLesson()
	{
		// Every object tagged "Help Dialog" is destroyed, and nLesson becomes -1, so Update then
		// checks only the scores.
		GameObject[] helpDialogs = GameObject.FindGameObjectsWithTag("Help Dialog");

		foreach (GameObject dialog in helpDialogs)
			Destroy(dialog);

        Pause(false);
		nLesson = -1;
		enabled = true;

		csSimpleSpotSound.Create(transform.position,csArena.theArena.sndBraaam,500);
        csArena.theArena.AddMessage(csText.get(csText.Type.GAME_HALF), Color.white, 10f, true, true);
	}

	public void MoveTo(int index)
	{
        // The unit drives itself to the waypoint while manual control is switched off.
        csArena.theArena.myControl.NavigateTo(Track[index]);
        
		csArena.theArena.myControl.enabled = false;
		csArena.theArena.myUnit.enabled = true;
	}

	public void Progress()
	{
		nLesson ++;
        csArena.theArena.unitCam.rotateMode = false;
        switch (nLesson)
        {
            case 4:
                HomeActivate();
                break;
            case 6:
                AdjustLevel(6);
                Pause(false);
                csArena.theArena.myControl.enabled = false;
                break;
            case 7:
                csArena.theArena.OnSomeoneDead(csArena.theArena.myUnit, 0);
                break;
            case 8:
                AdjustLevel(1);
                csArena.theArena.myControl.enabled = true;
                break;
            case 9:
                csGame.theGame.ShowWait(true);
                // Finishing reports tutorial completion, then requests the item count, and only
                // then leaves the level. The wait indicator stays up until both callbacks have
                // returned.
                csGame.theGame.TutorialComplete(delegate(int nResult)
                {
                    csGame.theGame.UpdateLocation(csGame.Location.On_Line);
                    csGame.theGame.RequestItemLeft(delegate(int nItemResult)
                    {
                        csGame.theGame.ShowWait(false);
                        csGame.returnLevel(false);
                    });
                });
                return;
            case 10:
                csGame.theGame.UpdateLocation(csGame.Location.On_Line);
                csGame.returnLevel(false);
                return;
        }

        if (nLesson <= 6)
            MoveTo(nLesson);

		enabled = true;
	}
}
