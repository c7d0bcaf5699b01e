/*
 * Keeps a message log dialog that shows one stored message at a time, with its sender picture,
 * name and text. Network text reaches OnTextIncomming: rid -1 carries mission data for
 * OnMissionReceived, and any other rid is a teammate's chat line. Adding a message or paging with
 * OnClick sets bDirty, and the next Update redraws the title counter and the current message.
 * LateUpdate eases the dialog between its captured position and a lowered one. OnGUI polls the
 * touch keyboard, and OnClick(3) reaches DoAction, which opens typing on one call and sends the
 * text on the next.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System;

/// <summary>
/// Holds one log entry: the id used to load the sender's picture (null skips loading), the display
/// name and the message text.
/// </summary>
public class csMsg
{
    public string strFID;
    public string strName;
    public string strMessage;
    public csMsg(string FID, string Name, string Msg)
    {
        strFID = FID;
        strName = Name;
        strMessage = Msg;
    }
};
public class csMsgLogDialog : csDialog
{
    TouchScreenKeyboard keyboard;

    public GUISkin skin;
    /// <summary>
    /// Set by Start, so it points to the most recently started dialog.
    /// </summary>
    public static csMsgLogDialog theLog;

    public Texture  texNoise;
    public csMsText msFrom;
    public Transform inputBox;
    public Transform tIcon;
    public csMaterialShift noise;
    public csSimpleColorLerp incomming;
    

    bool bTyping;

    protected static string strDialogPrefab = "UI/pfMCDialog_MsgLog";
    private string strChat = string.Empty;
    public List<csMsg> msgs = new List<csMsg>();
    /// <summary>
    /// Index into msgs of the message on screen; it stays 0 while the log is empty.
    /// </summary>
    private int nIndex;
    /// <summary>
    /// Starts true so the first Update draws the title even with no messages.
    /// </summary>
    private bool bDirty = true;

    /// <summary>
    /// Starts true, but Start flips it through OnClick(0), so the dialog begins lowered.
    /// </summary>
    private bool bMaximized = true;
    /// <summary>
    /// Vector3.zero means the resting position has not been captured yet.
    /// </summary>
    private Vector3 orgPosition = Vector3.zero;
    private Vector3 downPosition;

    public static csMsgLogDialog Create(MonoBehaviour root)
    {
        // The prefab is loaded by path and spawned at (1000, 0, -2).
        GameObject newObj = Instantiate(Resources.Load(strDialogPrefab), new Vector3(1000, 0, -2), Quaternion.identity) as GameObject;
        csMsgLogDialog dlg = newObj.GetComponent<csMsgLogDialog>();
        dlg.root = root;
        
        return dlg;
    }

    // Use this for initialization
    public override void Start()
    {
        theLog = this;
        // The log starts empty each time the dialog starts.
        msgs.Clear();
        OnClick(0, null);
    }

    void LateUpdate()
    {
        // The position is captured on the first LateUpdate, after placement is done.
        if (orgPosition == Vector3.zero)
        {
            orgPosition = transform.position;
            // The lowered position sits 4 times the object's y scale below the resting one.
            downPosition = transform.position + Vector3.down * 4 * transform.localScale.y;
        }
        // The eased factor moves a fixed share of the remaining distance per frame; at 60 fps,
        // 5/60 is about 8%.
        transform.position = Vector3.Lerp(transform.position, bMaximized ? orgPosition : downPosition, Time.deltaTime * 5);
    }


    public void Update()
    {
        if (bDirty)
        {
            bDirty = false;
            // The title gets the 1-based index and the count; with 3 messages and nIndex 1 it gets
            // 2 and 3, and an empty log gives 0 and 0.
            msTitle.UpdateText(string.Format(csText.get(csText.Type.ARENA_MSGLOG), msgs.Count > 0 ? nIndex + 1 : 0, msgs.Count));
            // Guards the empty log, where nIndex 0 is not a valid index.
            if(nIndex < msgs.Count)
                loadMsg(msgs[nIndex]);
        }

        // Viewing the newest message while maximized stops the incoming flash.
        if (nIndex == msgs.Count - 1 && bMaximized)
            incomming.tAutoFlash = 0;
    }

    void loadMsg(csMsg msg)
    {
        tIcon.gameObject.SetActive(true);
        msFrom.gameObject.SetActive(true);
        msMsg.gameObject.SetActive(true);
        // Scrolling noise stands in for the picture until the picture loads.
        tIcon.renderer.material.mainTexture = texNoise;
        noise.SetVelocity(17, 38);

        if (msg.strFID != null)
        {
            csGame.theGame.LoadPicture(msg.strFID, delegate(string fid, Texture texture)
            {
                // The picture may arrive after the user has paged away. It is applied only if the
                // fid still matches the message on screen.
                if (fid == msgs[nIndex].strFID)
                {
                    tIcon.renderer.material.mainTexture = texture;
                    noise.SetVelocity(0, 0);
                    noise.SetPos(0, 0);
                }
            });
        }
        msFrom.UpdateText(msg.strName);
        msMsg.UpdateText(msg.strMessage);
    }

    public void OnTextIncomming(int rid, byte[] raw)
    {
        // The mission payload holds three 32-bit ints at offsets 0, 4 and 8, in the byte order
        // BitConverter uses: type, bonus and action.
        if (rid == -1) // Mission re-arranged
        {
            if (raw == null || raw.Length < 12)
            {
                Debug.LogWarning("OnTextIncomming mission data too short");
                return;
            }
            OnMissionReceived(BitConverter.ToInt32(raw, 0), BitConverter.ToInt32(raw, 4), BitConverter.ToInt32(raw, 8));
            return;
        }
        csUnitBase unit = csArena.theArena.GetUnit(rid);
        if(unit == null)
        {
            Debug.LogWarning("OnTextIncomming unknown(rid=" + rid + ")");
            return;
        }
        // Only messages from units on the player's own team are logged; others are dropped.
        if (unit.info.idTeam == csGame.my.idTeam)
        {
            incomming.tAutoFlash = 1.0f;
            msgs.Add(new csMsg(unit.info.FID, unit.info.Name, Encoding.UTF8.GetString(raw)));
            // This follows new messages only when the viewer was on the previous newest one. With
            // 5 messages and nIndex 4, the count becomes 6 and nIndex moves to 5; with nIndex 2
            // the view stays put.
            if (nIndex >= msgs.Count - 2)
                nIndex = msgs.Count - 1;
            bDirty = true;
        }
    }

    void OnMissionReceived(int nType, int nBonus, int nAction)
    {
        // The type packs two digits; 23 gives main type 2 and subtype 3.
        int nMainType = nType / 10;
        int nSubType = nType % 10;

        // Both localized strings hold one entry per main type, separated by '/'.
        string[] conditions = csText.get(csText.Type.MISSION_CONDITION).Split(new char[] { '/' });
        string[] types = csText.get(csText.Type.MISSION_TYPE).Split(new char[] { '/' });

        // Rejects negative types and any main type or subtype outside the parameter table or the
        // text lists before they are used as indexes.
        if (nType < 0 || nMainType >= csArena.MissionParam.GetLength(0) || nSubType >= csArena.MissionParam.GetLength(1)
            || nMainType >= conditions.Length || nMainType >= types.Length)
        {
            Debug.LogWarning("OnMissionReceived unknown(type=" + nType + ")");
            return;
        }

        csArena.theArena.typeMission = nType;
        csArena.theArena.nMissionBonus = nBonus;

        int nParam = csArena.MissionParam[nMainType, nSubType];

        string strCondition = string.Format(conditions[nMainType], nParam);
        // The subtype is shown 1-based, so subtype 3 appears as "(4)".
        string strMissionTitle = types[nMainType] + "(" + (nSubType+1) + ")";

        string strMessage = string.Empty;
        incomming.tAutoFlash = 0.5f;

        // Action 0 announces a start. Actions -1, 1 and 2 report an outcome. Any other value logs
        // the plain title with empty text.
        switch(nAction)
        {
            case 0:
                string[] item = csText.get(csText.Type.MISSION_START).Split(new char[] { '/' });
                strMissionTitle = string.Format(item[0], strMissionTitle);
                strMessage = strCondition;
                break;
            case -1:
            case 1:
            case 2:
                csText.Type index = csText.Type.MISSION_SUCCESS;
                // Action -1 is always a failure. Action 1 counts as success only when
                // csArena.bMyTeam is true, and action 2 only when it is false.
                if (nAction == 1 && !csArena.bMyTeam || nAction == 2 && csArena.bMyTeam || nAction == -1) index = csText.Type.MISSION_FAILED;
                // The formatted outcome text must split at '/' into a title and a message; with no
                // '/' there is no item2[1].
                string[] item2 = string.Format(csText.get(index), strMissionTitle, strCondition).Split(new char[] { '/' });
                strMissionTitle = item2[0];
                strMessage = item2[1];     
                break;
        }

        msgs.Add(new csMsg("YOUR_MISSION_SENDER_FID", strMissionTitle, strMessage));
        // Mission messages always jump the view to the newest entry.
        nIndex = msgs.Count - 1;
        bDirty = true;
    }

    void OnGUI()
    {
        // The input overlay is drawn only while typing is active.
        if (!bTyping)
            return;

        SetGUIMatrix();
        GUI.skin = skin;

        Rect rt = new Rect();
        // The input box's world bounds are projected to screen space, then mapped back through the
        // inverse GUI matrix into GUI units.
        Vector3 p1 = GUI.matrix.inverse.MultiplyPoint(Camera.main.WorldToScreenPoint(inputBox.renderer.bounds.min));
        Vector3 p2 = GUI.matrix.inverse.MultiplyPoint(Camera.main.WorldToScreenPoint(inputBox.renderer.bounds.max));
        rt.width = p2.x - p1.x - 20;
        rt.height = p2.y - p1.y;
        rt.x = p1.x + 10;
        // GUI y grows downward while screen y grows upward, so the rectangle's top is flipped
        // against DefaultScreenHeight.
        rt.y = DefaultScreenHeight - p1.y - rt.height;

        GUIStyle ts = GUI.skin.GetStyle("TextField");
        ts.alignment = TextAnchor.MiddleLeft;
        if (keyboard != null)
        {
            // The keyboard text is mirrored each frame, trimmed and cut to at most 64 UTF-8 bytes.
            strChat = makeShort(keyboard.text.Trim(), 64);

            // Cancel clears the text before OnClick(3), so DoAction ends typing without sending
            // anything.
            if (keyboard.wasCanceled)
            {
                strChat = string.Empty;
                OnClick(3, null);
            }
            else if (keyboard.done)
            {
                OnClick(3, null);
            }
        }
    }

    /// <summary>
    /// Returns the longest character prefix whose UTF-8 encoding fits in nBytes. Twenty-two 3-byte
    /// characters with a 64-byte limit keep 21 characters, or 63 bytes. An empty string comes back
    /// unchanged.
    /// </summary>
    string makeShort(string raw, int nBytes)
    {
        char[] c = raw.ToCharArray();
        for (int i = c.Length; i > 0; --i)
        {
            if (Encoding.UTF8.GetBytes(c, 0, i).Length <= nBytes)
            {
                return new string(c, 0, i);
            }
        }

        return raw;
    }

    public void CloseKeyboard()
    {
        if (keyboard != null && keyboard.active)
        {
            keyboard.active = false;
            keyboard = null;
        }
        // The text is cleared even when no active keyboard was open.
        strChat = string.Empty;
    }

    /// <summary>
    /// Toggles typing: the first call opens an empty keyboard, and the next call sends the trimmed
    /// text, if any, under the player's own RID, then leaves typing.
    /// </summary>
    void DoAction()
    {
        if (bTyping)
        {
            strChat = strChat.Trim();
            if (strChat.Length > 0)
            {
                csGame.net.Talk(0, csGame.my.RID, 0, Encoding.UTF8.GetBytes(strChat.ToCharArray()));
            }
            bTyping = false;
        }
        else
        {
            bTyping = true;
            strChat = string.Empty;
            keyboard = TouchScreenKeyboard.Open (strChat, TouchScreenKeyboardType.Default, false, false, false, false, string.Empty);
        }
    }

    // root will send back the click event of arrow keys
    public override bool OnClick(int idButton, object param)
    {
        // Returns false only when paging cannot move past the first or last message; every other
        // id, including unknown ones, returns true.
        switch (idButton)
        {
            case 0: //  Maximize/Minimize
                bMaximized = !bMaximized;
                break;
            case 1 : // PREVIOUS
                if (nIndex > 0)
                {
                    nIndex--;
                    bDirty = true;
                }
                else return false;
                break;
            case 2 : // Next
                if (nIndex < msgs.Count - 1)
                {
                    nIndex++;
                    bDirty = true;
                }
                else return false;
                break;
            case 3 : 
                DoAction();
                break;
        }
        return true;
    }
}
