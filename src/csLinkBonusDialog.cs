/*
 * A dialog offering a link bonus through the player's social network. Awake chooses which buttons
 * and network icon to show, before the base setup runs. Start labels the buttons and, for every
 * network except ForKakao, asks for a recommend count and reveals the dialog when the count
 * arrives. Update rebuilds the text whenever bDirty is set. OnClick sends the paste, invite or
 * feed action that matches the button and network.
 */
using UnityEngine;

public class csLinkBonusDialog : csDialog
{
    public csMsText txtPaste;
    public csMsText txtPost;
    public Transform texSNS;

    protected static string strDialogPrefab = "UI/pfMCDialog_LinkBonus";
    /// <summary>
    /// Bonus amounts shown in the info text and passed to the invite and feed calls; being static,
    /// one value serves every dialog.
    /// </summary>
    public static string myBonus = "--";
    public static string yourBonus = "--";

	private int nRecommand;
	/// <summary>
	/// Static, so once it is set, IsAvail reports false for every later dialog in the process.
	/// </summary>
	private static bool bShown = false;
    /// <summary>
    /// Starts true so the first Update draws the text, with nRecommand still 0 until the count
    /// arrives.
    /// </summary>
    private bool bDirty = true;

    public static csDialog Create(MonoBehaviour root)
    {
		GameObject go = (GameObject)Instantiate(Resources.Load(strDialogPrefab));
        csLinkBonusDialog theDlg = go.GetComponent<csLinkBonusDialog>();

        theDlg.root = root;

        return theDlg;
    }

	public override void Awake()
	{
        if(csGame.mySNStype != csGame.SNS.none)
		{
			txtPost.transform.parent.gameObject.SetActive(true);

			string resName = csGame.mySNStype.ToString();
			// The icon name is the enum name except for the two Kakao variants; ForKakao also
			// hides the paste button.
			if(csGame.mySNStype == csGame.SNS.Kakao)
				resName = "KakaoStory";
			if(csGame.mySNStype == csGame.SNS.ForKakao)
			{
        		resName = "Kakao";
        		txtPaste.transform.parent.gameObject.SetActive(false);
			}

            texSNS.renderer.material.mainTexture = (Texture)Resources.Load("imgSNS/"+resName);
		}
		
		base.Awake();
	}

	public override void Start()
	{
		base.Start();

        // LINK_COMMAND must split into at least three '/' parts. Band labels the paste button with
        // part 2 and the others use part 0; ForKakao labels the post button with part 2 and the
        // others use part 1.
        string[] strs = csText.get(csText.Type.LINK_COMMAND).Split(new char[]{'/'});
		txtPaste.UpdateText(strs[(csGame.mySNStype == csGame.SNS.Band) ? 2 : 0]);
        txtPost.UpdateText(strs[(csGame.mySNStype == csGame.SNS.ForKakao) ? 2 : 1]);

        if(csGame.mySNStype != csGame.SNS.ForKakao)
			csGame.theGame.TestRecommand(delegate(int value) {
                nRecommand = value;   // just for advice

                csGame.theGame.ShowWait(false);
                gameObject.SetActive(true);
                bShown = true;
                bDirty = true;
			});
		else
            msMsg.UpdateText(csText.get(csText.Type.LINK_BONUS_KAKAO));
	}

    public void Update()
    {
        if(bDirty)
        {
            UpdateText();
            bDirty = false;
        }
    }
	
    public static bool IsAvail()
	{
		// Only markets 4 and 100 or above offer the dialog, and only until it has been shown.
		if(csGameHelper.MARKET == 4 || csGameHelper.MARKET >= 100)
			return !bShown;

		return false;
	}

    private void UpdateText()
    {
        if(csGame.mySNStype != csGame.SNS.ForKakao)
            msMsg.UpdateText(string.Format(csText.get(csText.Type.LINK_INFO),
                                           nRecommand,
		    								myBonus, yourBonus));
    }

	public override bool OnClick(int idButton, object param)
	{
        switch(idButton)
        {
        case 0: // normal
            // Band invites instead of pasting and leaves bShown unchanged.
            if(csGame.mySNStype != csGame.SNS.Band)
            {
                //paste
                bShown = true;
                csGame.theGame.pasteLink(csGame.my.UUID);
            }
            else
            {
                csGame.theGame.SNSInvite(myBonus, yourBonus);
            }
            break;

        case 1: // feed post
            switch(csGame.mySNStype)
            {
            case csGame.SNS.FaceBook:
                csGame.theGame.FBFeed(myBonus, yourBonus, delegate(int result) {
                    Destroy(gameObject);
                });
                // Facebook destroys the dialog itself when the feed call reports back, so it skips
                // the base handling; networks without a feed skip it too.
                return true;
            
            case csGame.SNS.Kakao:
            case csGame.SNS.Band:
                csGame.theGame.SNSFeed(myBonus, yourBonus);
                break;

            case csGame.SNS.ForKakao:
                bShown = true;
                csGame.theGame.SNSInvite(myBonus, yourBonus);
                break;

            default:
                return true;
            }
            break;
        }

        return base.OnClick(idButton, param);
	}
}
