using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base of every dialog: title and message texts, the result callback and closing. The two Create
/// forms build a plain message box; only those boxes are counted in Popup.
/// </summary>
public class csDialog : csMobileHelper {
	public delegate bool OnDialogResult(int idButton);

	public MonoBehaviour root;
	public csMsText msTitle, msMsg;
	public OnDialogResult OnDialogResultDelegate;

	protected static string strDialogPrefab = "UI/pfMCDialog_MsgBox";

	/// <summary>
	/// Open message boxes, oldest first.
	/// </summary>
	public static List<csDialog> Popup = new List<csDialog>();

	//---------------------------------
	// Create
	public static csDialog Create(	MonoBehaviour root, Vector3 position, string strTitle, string strMsg, 
									string[] strButton, OnDialogResult callback = null )
	{
		GameObject dialog = (GameObject)GameObject.Instantiate(Resources.Load(strDialogPrefab), position, Quaternion.identity);
		csDialog cs = dialog.GetComponent<csDialog>();

		cs.msTitle.strText = strTitle;
		cs.msMsg.strText = strMsg;
		cs.root = root;

		// Buttons are laid out as in csTopmostDialog: centred in a row, id = index.
		float center = 0 - (strButton.Length -1) * 0.8f;
		for( int i = 0; i < strButton.Length; i++ )
		{
			GameObject btn = (GameObject)GameObject.Instantiate(Resources.Load("UI/txtCircleButton"));
			btn.transform.parent = dialog.transform;
			btn.transform.localPosition = new Vector3(center + i * 1.6f, -1.25f, -0.5f);
			btn.transform.localScale = 1.2f * Vector3.one;
			foreach( Transform t in btn.GetComponentsInChildren<Transform>() )
				t.gameObject.layer = dialog.layer;
			csSimpleButton sb = btn.GetComponent<csSimpleButton>();
			sb.handler = cs;
			sb.id = i;
			csMsText mt = btn.GetComponentInChildren<csMsText>();
			mt.strText = strButton[i];
		}

		cs.OnDialogResultDelegate = callback;
		Popup.Add(cs);

		return cs;
	}
	public static csDialog Create(	MonoBehaviour root, Vector3 position, string strTitle, string strMsg, 
									string strButton, OnDialogResult callback = null )
	{
		return Create(root, position, strTitle, strMsg, new string[1] { strButton }, callback);
	}

	/// <summary>
	/// Closes the newest message box without calling its callback. It leaves Popup at once, since
	/// Destroy only happens at the end of the frame. False when none is open.
	/// </summary>
	public static bool CloseLastModal()
	{
		if( Popup.Count == 0 ) return false;

		csDialog last = Popup[Popup.Count - 1];
		Popup.RemoveAt(Popup.Count - 1);
		if( last != null ) Destroy(last.gameObject);
		return true;
	}

	public void SetCallBack(OnDialogResult cb)
	{
		OnDialogResultDelegate = cb;
	}

	/// <summary>
	/// Hands idButton to the callback, then closes; a callback that returns true keeps the dialog
	/// open.
	/// </summary>
	public void Close(int idButton = 999)
	{
		OnDialogResult cb = OnDialogResultDelegate;
		if( cb != null && cb(idButton) ) return;

		OnDialogResultDelegate = null;
		Destroy(gameObject);
	}

	public virtual void Awake()
	{
	}

	public override void Start()
	{
		base.Start();
	}

	/// <summary>
	/// Clean-up lives here, because some dialogs close with a bare Destroy(gameObject).
	/// </summary>
	public virtual void OnDestroy()
	{
		Popup.Remove(this);
	}

	public override bool OnClick(int idButton, object param)
	{
		Close(idButton);
		return true;
	}
}
