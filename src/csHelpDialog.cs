/*
 * Tutorial help dialog that shows a title and a message taken from one localized text split on
 * '/', optionally reads both aloud by text-to-speech, and can close itself after tLife seconds as
 * if Next had been pressed. Its buttons advance, cancel or quit the lesson, stop speech, and then
 * defer to the base dialog.
 */
using System;
using UnityEngine;

public class csHelpDialog : csDialog
{
	public csText.Type typeHelp;
	public float tLife = -1f;
	public bool TTS = true;

	new protected static string strDialogPrefab = "TestDrive/pfMCDialog_Help";
	new public static csHelpDialog Create(MonoBehaviour root)
	{
		GameObject goDialog = (GameObject) UnityEngine.Object.Instantiate(Resources.Load(strDialogPrefab));
		csHelpDialog dlg = goDialog.GetComponent<csHelpDialog>();
		dlg.root = root;
		return dlg;
	}

	public override void Start()
	{
		// Beginners at level 1 with no lesson skip help: the lesson advances and the dialog is
		// destroyed.
		if( csTDControl.theTD.nLesson == -1 && csGame.my.Level() < 2 )
		{
			csTDControl.theTD.Progress();
			Destroy(this.gameObject);
			return;
		}
		string[] strText = csText.get(typeHelp).Split('/');
		// Text without a '/' leaves the prefab's title and message as they are.
		if( strText != null && strText.Length > 1 )
		{
			msTitle.UpdateText(strText[0]);
			if( TTS )
				csGameHelper.DoTTS(strText[0]+"\n", false, null);
			msMsg.UpdateText(strText[1]);
			if( TTS )
				csGameHelper.DoTTS(strText[1], false, null);
		}
	}

	public void Update()
	{
		// The default of -1 disables the timer; it fires once, since tLife stays below zero
		// afterwards.
		if( tLife >= 0f)
		{
			tLife -= Time.deltaTime;
			if(tLife < 0f)
				OnClick(1, null);
		}
	}

	public override bool OnClick(int idButton, object param)
	{
		switch( idButton )
		{
		case -1:
			// QUIT
			csGame.theGame.UpdateLocation(csGame.Location.On_Line);
			csGame.returnLevel(false);
			break;
		case -2:
			// RESTART
			csTDControl.theTD.CancelLesson();
			break;
		case 1:
			// NEXT
			csTDControl.theTD.Progress();
			break;
		}
		if(TTS)
			csGameHelper.StopTTS();
		return base.OnClick(idButton, param);
	}
}
