/*
 * Shows a player's floating name tag with portrait, nation flag, medal markers, grade and name,
 * plus a timed speech bubble and a ping-coloured status light. Create instantiates the prefab and
 * stores the player record. Start reads that record on the first frame, so info must be assigned
 * before then. Update turns the tag toward camLook and pulls it toward the camera by the alpha of
 * lerp's current colour. Update also runs the bubble: SetMessage only stores the text and flags
 * it, and the next Update lays it out and shows it for ten seconds, fading in the last one.
 */
using UnityEngine;

public class csGeneralInfo : csMobileHelper
{
    public csMsText txtName;
    public csMsText txtMsg;
    public TextMesh txtGrade;

    public Transform tIcon;
    public Transform tNation;
    public Transform tMsgBox;

    public GameObject[] MOH;
    public Camera camLook;
    public Renderer pingState;

    public csSimpleColorLerp lerp;
    public csMaterialShift noise;
    /// <summary>
    /// Last latency passed to SetPing; stays -1 until the first call.
    /// </summary>
    public int miliPing = -1;

    private player info;
    /// <summary>
    /// Seconds the bubble stays visible; Update sets it to 10 when a message arrives and counts it
    /// down each frame.
    /// </summary>
    private float tMsgAlert = 0f;
    private bool bDirty = false;
    /// <summary>
    /// Resting local position saved in Start; Update restores it every frame before offsetting, so
    /// the offsets never accumulate.
    /// </summary>
    private Vector3 orgPosition;


	public override void Start ()
	{
        base.Start();

        // The portrait arrives through a callback, and only then is the noise material shift
        // stopped and zeroed.
        if (info.hasValidFID())
            csGame.theGame.LoadPicture(info.FID, delegate(string fid, Texture texture) {
                tIcon.renderer.material.mainTexture = texture;
                noise.SetVelocity(0f,0f);
                noise.SetPos(0f,0f);
            });

        csRankDetail.SetNationFlag(tNation, info.LOC);

        // SRDHK packs five 6-bit fields, each read by shifting it down and masking with 0x3F. For
        // example, 0x01000000 gives 1 in the top field, which is at most 2, so MOH[0] shows. The
        // lowest field uses the looser limit 7.
        uint srdhk = info.SRDHK;
        MOH[0].SetActive(((srdhk >> 24) & 0x3F) <= 2);
        MOH[1].SetActive(((srdhk >> 18) & 0x3F) <= 2);
        MOH[2].SetActive(((srdhk >> 12) & 0x3F) <= 2);
        MOH[3].SetActive(((srdhk >>  6) & 0x3F) <= 2);
        MOH[4].SetActive(((srdhk      ) & 0x3F) <= 7);

        txtGrade.text = info.Grade();
        txtName.UpdateText(info.Name.Trim());

        orgPosition = transform.localPosition;
	}

    public static csGeneralInfo Create(player info)
    {
		GameObject go = (GameObject)Instantiate(Resources.Load("Garage/pfGeneralInfo"));
        csGeneralInfo nametag = go.GetComponent<csGeneralInfo>();

        nametag.info = info;
        return nametag;
    }

    public void Update()
    {
        if(camLook)
        {
            Vector3 dir = transform.position - camLook.transform.position;
            transform.rotation = Quaternion.LookRotation(dir);

            // dir points from the camera to the tag, so -dir scaled by an alpha of 0.5 moves the
            // tag halfway toward the camera; an alpha of 0 leaves it at orgPosition.
            transform.localPosition = orgPosition;
            transform.Translate(-dir*lerp.GetColor().a, Space.World);
        }

        if (bDirty)
        {
            tMsgBox.gameObject.SetActive(true);
            tMsgBox.renderer.material.SetColor("_TintColor", new Color(1f,1f,1f,0.3f));
            txtMsg.SetColor(Color.black);
            // Wraps the text at 12 and sizes the box by line count: 3 lines give a height of 7.5
            // and a y of -1.8-0.5 = -2.3, so the box grows downward.
            txtMsg.UpdateText(csMsText.AutoLineFeed(txtMsg.strText, 12));
            int nLine = txtMsg.GetLineCount();
            tMsgBox.localScale = new Vector3(9f,2.5f*nLine,0f);
            tMsgBox.localPosition = new Vector3(0f,-1.8f-0.25f*(nLine-1),0.2f);

            tMsgAlert = 10;

            lerp.on = true;
            bDirty = false;
        }

        Color col = Color.black;
        if(tMsgAlert > 0)
        {
            tMsgAlert -= Time.deltaTime;
            // In the last second the text alpha follows the fractional part of tMsgAlert and the
            // box tint fades from 0.3 alpha. A slightly negative value after the final step just
            // clamps Lerp to transparent.
            if(tMsgAlert < 1f)
            {
                col = Color.Lerp(new Color(0f,0f,0f,0f),Color.black,tMsgAlert-(int)tMsgAlert);
                tMsgBox.renderer.material.SetColor("_TintColor", Color.Lerp(new Color(0f,0f,0f,0f), new Color(1f,1f,1f,0.3f), tMsgAlert));
            }
            txtMsg.SetColor(col);
        }
        else
        {
            // With no message pending, this hides and blanks the bubble every frame.
            tMsgBox.gameObject.SetActive(false);
            txtMsg.UpdateText(string.Empty);
        }
    }

    public void SetMessage(string str)
    {
        txtMsg.strText = str;
        bDirty = true;
    }

    public void OnTrigger()
    {
        lerp.on = !lerp.on;
    }

    public void OnReset()
    {
        lerp.on = false;
    }

    public void SetPing(int mili)
    {
        miliPing = mili;
        // Lerp clamps mili/300, so 0 ms or less gives hue 0.5 (cyan), 150 ms gives 0.25, and 300
        // ms or more gives 0 (red).
        float hue = Mathf.Lerp(0.5f, 0.0f, mili/300f);
        Color tint = HSVToRGB(hue,1f,1f);
        lerp.onColor = HSVToRGB(hue,0.5f,0.05f);
        lerp.onColor.a = 0.5f;
        pingState.material.SetColor("_TintColor", tint);
    }

    /// <summary>
    /// Sector-based HSV to RGB with h in 0..1. The ifs run from the highest sector down, so the
    /// smallest threshold above hu wins, and hu of 5 or more keeps the initial (v,p,q). For h =
    /// 0.5, hu = 3, which gives p = 0, q = 1 and t = 0; the hu&lt;4 branch then yields (0,1,1).
    /// </summary>
    private Color HSVToRGB(float h, float s, float v) {
        float hu = h*6f;
        float p = v*(1f-s);
        float q = v*(1f-s*(hu-Mathf.Floor(hu)));
        float t = v*(1f-s*(1f-(hu-Mathf.Floor(hu))));

        Vector3 rgb = new Vector3(v,p,q);
        if(hu < 5f)
        {
            rgb.Set(t,p,v);
        }
        if(hu < 4f)
        {
            rgb.Set(p,q,v);
        }
        if(hu < 3f)
        {
            rgb.Set(p,v,t);
        }
        if(hu < 2f)
        {
            rgb.Set(q,v,p);
        }
        if(hu < 1f)
        {
            rgb.Set(v,t,p);
        }
        return new Color(rgb.x, rgb.y, rgb.z);
    }
}
