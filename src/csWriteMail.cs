/*
 * Mail composing page: inputs[0] is the recipient and inputs[1] the body, both edited through the
 * touch-screen keyboard. Tapping a box (button id equal to its index) opens the keyboard. Each
 * frame OnGUI copies the keyboard text, trimmed and cut to the box's UTF-8 byte limit, into
 * strMaking, and commits it to the visible text when done or restores it on cancel. Button 100
 * checks the fields and gold, sends the mail and reports the server result in a dialog, reloading
 * the sent list on success.
 */
using UnityEngine;
using System;

[System.Serializable]
public class csInputBox {
	/// <summary>
	/// Text being typed; it reaches the visible msText only through UpdateText.
	/// </summary>
	public string strMaking;
	public Transform uiBox;
	public csMsText msText;
	public int nMaxByte;
	public bool bMultiLine;
	
	public void UpdateText() {
		msText.UpdateText(strMaking);
		msText.gameObject.SetActive(true); // Maybe first time.
	}
}

public class csWriteMail : csMobileHelper {
	public GUISkin skin;

	public csInputBox[] inputs;

	private csInputBox editing = null;
	private TouchScreenKeyboard keyboard = null;

	public csMailDialog root;

	/// <summary>
	/// Set from the send callback so the next Update refreshes every box and hides the wait
	/// indicator.
	/// </summary>
	private bool bDirty = false;

	void OnDestroy() {
		CloseKeyboard();
	}
	void Update() {
		if( bDirty ) {
			bDirty = false;
			updateDisplay();
			csGame.theGame.ShowWait(false);
		}
	}
	
	public void SetNewMail(string strReceiver = "") {
		inputs[0].strMaking = strReceiver;
		inputs[1].strMaking = string.Empty;
		updateDisplay();
	}

	private void updateDisplay() {
		foreach( csInputBox line in inputs )
			line.UpdateText();
	}
	private bool IsMailCompleted() {
		// Checks the committed text: the recipient needs more than 2 characters and the body at
		// least one. The recipient must not be a case-insensitive prefix of the player's own name,
		// so "ALE" is refused for "Alex". Only the gold check shows a dialog.
		if( inputs[0].msText.strText.Length <= 2 )
			return false;
		if( inputs[1].msText.strText.Length == 0 )
			return false;
		if( csGame.my.Name.ToUpper().StartsWith(inputs[0].msText.strText.ToUpper()) )
			return false;
		if( csGame.my.Gold < 100 ) {
			csTopmostDialog.Create(this, Vector3.zero, csText.get(csText.Type.GARAGE_WARN), csText.get(csText.Type.GARAGE_NOT_ENOUGH_MONEY) + "\n< 100 Gold", csText.get(csText.Type.OK), delegate(int react) { return false; });
			return false;
		}
		return true;
	}
	public override bool OnClick(int idButton, object param)
	{
		switch( idButton ) {
		default:
			if( idButton >= 0 && idButton < inputs.Length ) {
				// Switching boxes first commits the previous box's pending text.
				if( editing != null )
					editing.UpdateText();
				editing = inputs[idButton];
				keyboard = TouchScreenKeyboard.Open(editing.msText.strText, TouchScreenKeyboardType.Default,
				                                    false, false, false, false, string.Empty);
			}
			break;
		case 100: // Write complete
			CloseKeyboard();
			if( !IsMailCompleted() ) return false; // Not completed
			
			csGame.theGame.ShowWait(true);
			csGame.theGame.RequestMailWrite( inputs[0].msText.strText , inputs[1].msText.strText,
				delegate(csTextFile src) {
					bDirty = true;
					// GETSEND/ResultCode/RemainGold/RID,Name
					string strMsg = string.Empty;
					csText.Type titleType = csText.Type.MISSION_FAILED;
					csGame.theGame.ShowWait(false);
					// Arg 3 is the result code: -1 and -2 clear the recipient, -3 means not enough
					// gold, and any other value counts as success, which takes the new gold from
					// arg 4, clears the form and reads the recipient's name from scene 11.
					switch( src.getIntArg(3) ) {
					default: //SendSuccess
						csGame.my.Gold = src.getIntArg(4);
						csGarage.theGarage.UpdateUserInfo();

						SetNewMail();
						
						src.readScene(11);
						titleType = csText.Type.MISSION_SUCCESS;
						strMsg = string.Format(csText.get(csText.Type.MAIL_SEND_OK), src.readNextLine());
						root.ReloadSentList();
						break;
					case -2:
					case -1:
						inputs[0].strMaking = string.Empty; // Receiver. Retry
						strMsg = csText.get(csText.Type.MAIL_SEND_FAILED);
						break;
					case -3:
						strMsg = csText.get(csText.Type.GARAGE_NOT_ENOUGH_MONEY);
						break;
					}
					string[] typeMsg = csText.get(titleType).Split('/');
					csTopmostDialog.Create(this, Vector3.zero, string.Format(typeMsg[0], string.Empty), strMsg, csText.get(csText.Type.OK), delegate(int react) { return false; });
				}
			);
			break;
		}
		return true;
	}
	
	private void CloseKeyboard() {
		// An active keyboard is dismissed; otherwise the edited box's pending text is committed.
		if( keyboard != null && keyboard.active ) {
			keyboard.active = false;
			keyboard = null;
		} else if( editing != null ) { // Error processing
			editing.UpdateText();
		}
		editing = null;		
	}
	
	//----------------------------------
	// IMGUI
	void OnGUI()
	{
		SetGUIMatrix();
		GUI.skin = skin;

		if( editing != null && keyboard != null ) {
			editing.strMaking = makeShort( keyboard.text.Trim(), editing.nMaxByte);
			if( keyboard.wasCanceled ) {
				editing.strMaking = editing.msText.strText;
				CloseKeyboard();
			}
			else if( keyboard.done ) {
				editing.UpdateText();
				CloseKeyboard();
			}
		}
	}

	//! GUI Implementation
	private Rect GetRect( Transform ui ) {
		Rect r = new Rect();
		// Maps the renderer's world bounds into GUI space, then flips y against
		// DefaultScreenHeight because screen y grows upward.
		Vector3 min = GUI.matrix.inverse.MultiplyPoint(Camera.main.WorldToScreenPoint(ui.renderer.bounds.min));
		Vector3 max = GUI.matrix.inverse.MultiplyPoint(Camera.main.WorldToScreenPoint(ui.renderer.bounds.max));
		r.width = max.x - min.x;
		r.height = max.y - min.y;
		r.x = min.x;
		r.y = DefaultScreenHeight - min.y - r.height;
		return r;
	}
	/// <summary>
	/// Tries the longest prefix first and shrinks one char at a time, skipping cuts that end on a
	/// high surrogate. For "héllo" with 2 bytes, "hé" needs 3, so the result is "h". The result is
	/// empty when even the first char is too large.
	/// </summary>
	private string makeShort(string raw, int nBytes) {
		char[] chars = raw.ToCharArray();
		for( int i = chars.Length; i > 0; i-- ) {
			if( char.IsHighSurrogate(chars[i-1]) ) continue;
			if( System.Text.Encoding.UTF8.GetBytes(chars, 0, i).Length <= nBytes )
				return new string(chars, 0, i);
		}
		return string.Empty;
	}
}
