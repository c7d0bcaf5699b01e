using UnityEngine;

/// <summary>
/// A short notice for csSpotMessage: its text, the seconds it stays and, with bCountDown, a text
/// formatted with the minutes and seconds left ({0} and {1}).
/// </summary>
public class SystemNotifyMessage
{
	public string strMessage;
	public float tAlive;
	public bool bCountDown;

	public SystemNotifyMessage(string strMessage, float tAlive, bool bCountDown)
	{
		this.strMessage = strMessage;
		this.tAlive = tAlive;
		this.bCountDown = bCountDown;
	}

	public override string ToString()
	{
		if( !bCountDown ) return strMessage;

		int nSeconds = Mathf.Max(0, Mathf.CeilToInt(tAlive));
		return string.Format(strMessage, nSeconds / 60, nSeconds % 60);
	}
}
