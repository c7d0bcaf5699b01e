/*
 * Builds a topmost message dialog from a prefab: title and message text, plus one circle button
 * per label. Each button is wired back to the dialog with its array index as its id, so a callback
 * result of 0 means the first label. The single-label overload wraps its label in an array.
 */
using UnityEngine;

public class csTopmostDialog : csDialog {
	//---------------------------------
	// Create
	static public csTopmostDialog Create(	MonoBehaviour root, Vector3 position, string strTitle, string strMsg, 
	                                      	string[] strButton, OnDialogResult callback = null )
	{
		GameObject dialog = (GameObject)GameObject.Instantiate(Resources.Load("UI/pfTopMostDialog"), position, Quaternion.identity);
		csTopmostDialog cs = dialog.GetComponent<csTopmostDialog>();
		
		//Direct Rule!!
		cs.msTitle.strText = strTitle;
		cs.msMsg.strText = strMsg;
		cs.root = root;
	
		//Dialog 생성될때 생성되는  버튼 ( 기본 :  OK & CANCEL)
		float center = 0 - (strButton.Length -1) * 0.8f;
		for( int i = 0; i < strButton.Length; i++ )
		{
			GameObject btn = (GameObject)GameObject.Instantiate(Resources.Load("UI/txtCircleButton"));
			btn.transform.parent = dialog.transform;
			btn.transform.localPosition = new Vector3(center + i * 1.6f, -1.25f, -0.5f);
			btn.transform.localScale = 1.2f * Vector3.one;
			csSimpleButton sb = btn.GetComponent<csSimpleButton>();
			sb.handler = cs;
			sb.id = i;
			csMsText mt = btn.GetComponentInChildren<csMsText>();
			//Direct Rule!!
			mt.strText = strButton[i];
		}

		//Dialog 결과 : YES/OK/NO/CANCEL
		cs.OnDialogResultDelegate = callback;

		//GameObject 스크립트 호출시 , 스크랩트로 귀속되서 GameObject layer 반영 안됨.  해서 다시 Dialog layer 보다 +1
		cs.SetLayer(cs.transform);

		return cs;
	}
	static public csDialog Create(	MonoBehaviour root, Vector3 position, string strTitle, string strMsg, 
		string strButton, OnDialogResult callback = null )
	{
		// Returns the same dialog, typed as csDialog.
		return Create (root, position, strTitle, strMsg, new string[1] { strButton }, callback);
	}

	/// <summary>
	/// Recursively copies this dialog's layer onto t and all its descendants, including the buttons
	/// parented above.
	/// </summary>
	protected void SetLayer(Transform t) {
		t.gameObject.layer = gameObject.layer;
		for( int i = 0; i < t.childCount ; i++ ) {
			SetLayer( t.GetChild(i) );
		}
	}
}
