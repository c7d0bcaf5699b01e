/*
 * Shows a fixed string, or one looked up through csText by idText, in one of two text components
 * and keeps it within a width limit. Awake keeps the TextMesh on Android and the SysFontText
 * elsewhere, destroying the other, so later calls check each for null. Start sets the font
 * rescaler and passes the first text to UpdateText, which OnLocaleChanged also calls. UpdateText
 * can wrap the string, then gives SysFontText a pixel width or shrinks the TextMesh horizontally
 * to fit.
 */
using UnityEngine;

public class csMsText : MonoBehaviour
{
    private const float fontScale = 2.5E-3f;

    public string strText;
    public float fRatio = 1f;
    public csText.Type idText;
    public SysFontText sft;
    public TextMesh tmDebug;
    public Transform tLimitBox;
    public int posAutoLF;
    public float fMaxPixelWidth;
    public Font font;

    Vector3 debugScale;

    void Awake() {
        if (Application.platform == RuntimePlatform.Android) {
            if (sft) Object.Destroy(sft.gameObject);
        }
        else {
            if (tmDebug) Object.Destroy(tmDebug.gameObject);
            tmDebug = null;
            if (sft) sft.gameObject.SetActive(true);           
        }
    }

    void Start()
    {
        if (sft) sft.SetRescaler(fontScale * (Screen.height/csMobileHelper.DefaultScreenHeight)/(Screen.width/csMobileHelper.DefaultScreenWidth), fontScale);
        
        if (idText != csText.Type.NONE) 
            strText = csText.get(idText);

        UpdateText(strText);

	}

	public void OnLocaleChanged () {
		if(idText != csText.Type.NONE)
			UpdateText (csText.get(idText));
	}

    /// <summary>
    /// Counts line breaks plus one: for "a\nb" the search finds index 1, restarts at 2 and then
    /// fails, giving 2, while an empty string gives 1.
    /// </summary>
    public int GetLineCount(){
        int i = 0;
        int count = 0;
        while ( i >= 0){ count++; i = strText.IndexOf('\n', i); if (i >= 0) i++; }
        return count;
    }

    public void SetColor( Color color ) {
        if( sft != null ) {
            sft.FontColor = color;
        }
        
        if( tmDebug != null ) {
            tmDebug.color = color;
        }
    }

    /// <summary>
    /// Wraps by width units, where a char above code 256 counts as coef and any other as 0.5, so
    /// charCount=2 fits four Latin letters; under Russian locale coef also becomes 0.5.
    /// </summary>
    static public string AutoLineFeed(string strNew, float charCount) {
        float width = 0.0f, width2 = 0.0f;
        float coef = 1.0f;  // 러시아어일 경우 문제..
        string strReturn = string.Empty;
        int start = 0;

        if (csLocale.getLocale() == csLocale.language.ru)
            coef = 0.5f;

        for (int i = 0; i < strNew.Length; i++) {
        	char key = strNew[i];
           width +=  key>256?coef:0.5f;

            if (key == '\n'){ // 강제 개행.
            	width = 0f;
                width2 = 0f;
                start = i + 1;
            }

            // The break is decided before key is appended, so a newline lands before it. With
            // charCount=2 and "ab cd", width2 is 1.5 after the space and width is 2.5 at d;
            // 2.5-1.5 is at most 1, so the newline goes after the space, giving "ab \ncd".
            if (width > charCount) { // 일반 개행
                if (width - width2 <= charCount*0.5f) { // 비율이 좀더 중간 쯤이면 한글자를 떼서 넣어줌. (보기 좋게 하려구..)
                    strReturn = strReturn.Insert(strReturn.Length - (i - start), "\n"); // 개행 삽입
                    start ++;
                    width -= width2;
                    width2 = 0;
                } else { // 한글자를 직접 삽입
                    strReturn += '\n';
                    width = 0;
                    width2 = 0;
                    start = i;
                }
            }
            else if (" ,.;:".IndexOf(key) >= 0) { // 영문인 경우, 공백을 이용함.
                start = i + 1;
                width2 = width;
            }

            strReturn += key;
        }

		return strReturn;
    }

    public void UpdateText( string strNew )
    {
		if(strNew == null)
		{
			strText = string.Empty;
		}
		else
		{
			strText = (posAutoLF > 0)?AutoLineFeed(strNew, posAutoLF):strNew;
		}

        if( sft != null && sft.Text != strText ) {
            float fPixelWidth = 0.0f;

			// 입력받은 공백크기도 참고.
            if( fMaxPixelWidth > 0.0f ) {
                fPixelWidth = fMaxPixelWidth;
            } else if( tLimitBox ) {
				// Converts the limit box world width back to pixels with the same fontScale used
				// in Start, undoing this object's own scale.
				fPixelWidth = tLimitBox.renderer.bounds.size.x / fontScale * fRatio / transform.lossyScale.x;
            }

            sft.SetMaxWidth( fPixelWidth );
            sft.Text = strText;
        }

        if( tmDebug != null && tmDebug.text != strText ) {
            tmDebug.text = strText;

            if( tLimitBox != null || fMaxPixelWidth > 0.0f ) {
                // Zero means a first call, so the mesh scale is saved; later calls restore it so
                // measuring starts unshrunk.
                if (debugScale == Vector3.zero)
                {
                    debugScale = tmDebug.transform.localScale;
                }
                else 
                {
                    tmDebug.transform.localScale = debugScale;
                }

                float displayMsTest;
                float msSize;
                float fOverflow = 1.0f;

                displayMsTest = GetNormalArea(tmDebug.renderer).x;

                if( fMaxPixelWidth == 0.0f ) {
					msSize = GetNormalArea(tLimitBox.renderer).x * fRatio;
                }
                else {
                    msSize = fMaxPixelWidth * fontScale*this.transform.lossyScale.x;
                }

                // Only shrinks: text 3 units wide in a 2-unit limit gives 1.5, dividing x scale by
                // 1.5, while text that fits keeps its scale.
                fOverflow = Mathf.Abs(displayMsTest/msSize);

				tmDebug.transform.localScale = new Vector3(debugScale.x / Mathf.Max(1.0f, fOverflow),debugScale.y, debugScale.z);
            }
        }
    }    

    

    /// <summary>
    /// Reads the bounds with the object at identity rotation, so a rotated object's enlarged box is
    /// not used, then restores the rotation.
    /// </summary>
    Vector2 GetNormalArea( Renderer ren ) {
        Quaternion q = ren.gameObject.transform.rotation;
        ren.gameObject.transform.rotation = Quaternion.identity;
        Vector2 vBoundsSize = new Vector2(ren.bounds.size.x, ren.bounds.size.y);
        ren.gameObject.transform.rotation = q;
        return vBoundsSize;
    }

}
