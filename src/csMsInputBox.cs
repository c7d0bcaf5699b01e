using UnityEngine;
using System.Text;

public class csMsInputBox : csMobileHelper
{
	public delegate void OnCompleted(string strResult);
		
	public GUISkin	skin;
 	public string	strMaking;
	public Transform uiBox;
	public csMsText	msText;
	public int		nMaxByte;
	public bool		bMultiLine;

	/// <summary>
	/// Only one box edits at a time, sharing one static keyboard.
	/// </summary>
	static csMsInputBox editing;
	bool	bDirty;
	public OnCompleted cbResult = null;
	
	private static TouchScreenKeyboard keyboard = null;
	
	void OnDestroy()
	{
		if( editing == this )
			CloseKeyboard();
	}

	void Update()
	{
		if( bDirty )
		{
			bDirty = false;
			UpdateText();
			// Text refresh is deferred to Update via bDirty, and the wait indicator is hidden
			// afterwards.
			csGame.theGame.ShowWait(false);
		}
	}
	
	public void UpdateText()
	{
		msText.UpdateText(strMaking);
		msText.gameObject.SetActive(true);

		if( cbResult != null )
		{
			cbResult(msText.strText);
		}
	}
		
	public void SetDefault(string strDefault)
	{
		strMaking = strDefault;
		UpdateText();
	}
	
	public int GetLength()
	{
		return msText.strText.Length;
	}
	
	public void SetFocus(bool bFocus)
	{
		if( bFocus )
		{
			// Switching boxes first commits the previous box's text before the keyboard is
			// reopened with this box's current text.
			if( editing != null )
				editing.UpdateText();
			editing = this;
			keyboard = TouchScreenKeyboard.Open(editing.msText.strText, TouchScreenKeyboardType.Default, false, false, false, false, string.Empty);
		}
		else
		{
			if( editing == this )
				editing = null;
			// The keyboard is closed only when no box is left editing, so losing focus on a box
			// that isn't editing keeps another box's keyboard open.
			if( editing == null ) // editing이 공백은 안된다.
				CloseKeyboard();
		}
	}
	
	public override bool OnClick(int idButton, object param)
	{
		SetFocus(true);
		return true;
	}
	
	void CloseKeyboard() // Unity Bug에 대한 대안으로.
	{
		if( keyboard != null && keyboard.active )
		{
			// Deactivated by hand and dropped, so a stale keyboard is never read in OnGUI.
			keyboard.active = false;
			keyboard = null;
		}
		else if( editing != null )
		{
			editing.UpdateText();
		}

		editing = null;
	}
	
	void OnGUI()
	{			
		SetGUIMatrix();
		GUI.skin = skin;
		
		if( editing == this && keyboard != null )
		{
			// Keyboard text is read each GUI pass, trimmed and cut to the byte limit before cancel
			// or done is checked.
			strMaking = makeShort(keyboard.text.Trim(), editing.nMaxByte);
			
			if( keyboard.wasCanceled )
			{
				// Cancel restores the last committed text, discarding the edit.
				strMaking = msText.strText;
				editing = null;		// handled here, so CloseKeyboard does not commit (and report) the text again
				CloseKeyboard();
			}
			else if( keyboard.done )
			{
				UpdateText();
				editing = null;
				CloseKeyboard();
			}
		}
	}
	
	Rect GetRect(Transform ui)
	{
		Rect rc = new Rect();
		
		// RenderTexture의 크기가 조절되었기 때문에 GUI도 확대 축소되었으므로 Camera로부터의 거리이용.
		Vector3 vMin = GUI.matrix.inverse.MultiplyPoint(Camera.main.WorldToScreenPoint(ui.renderer.bounds.min));
		Vector3 vMax = GUI.matrix.inverse.MultiplyPoint(Camera.main.WorldToScreenPoint(ui.renderer.bounds.max));
		
		rc.width = vMax.x - vMin.x; // if 3ds max units=meter then bounds.min(-0.25, 0.25, 0); bounds.max(0.25, -0.25, 0) 
		rc.height = vMax.y - vMin.y; // Invert Mesh를 할 수 없을 때를 대비해서 max, min을 반대로
		rc.x = vMin.x;
		// Flips Unity's upward Y into GUI downward Y against the 480-unit reference height.
		rc.y = csMobileHelper.DefaultScreenHeight - vMin.y - rc.height; // Unity Y축 up to GUI Y축 down
		
		return rc;
	}

	/// <summary>
	/// Returns the longest prefix whose UTF-8 size fits nBytes, e.g. three 3-byte characters with a
	/// limit of 7 keep two; a surrogate pair is never cut, and if even one character is too large
	/// the result is empty.
	/// </summary>
	string makeShort(string raw, int nBytes)
	{
		char[] chars = raw.ToCharArray();

		for(int i = chars.Length; i > 0; i--)
		{
			if( char.IsHighSurrogate(chars[i-1]) ) continue;
			if( System.Text.Encoding.UTF8.GetBytes(chars, 0, i).Length <= nBytes ) {
				return new string(chars, 0, i);
			}
		}

		return string.Empty;
	}
}
