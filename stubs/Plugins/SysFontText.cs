// Stand-in for the SysFont plugin's SysFontText: keeps the text and colour it is given, draws nothing.
using UnityEngine;

public class SysFontText : MonoBehaviour
{
	public string Text { get; set; }
	public Color FontColor { get; set; }

	public void SetMaxWidth(float fPixelWidth)
	{
	}

	public void SetRescaler(float fScaleX, float fScaleY)
	{
	}
}
