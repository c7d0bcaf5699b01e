using UnityEngine;

/// <summary>A scrolling arena message: its text, the seconds left and its colour.</summary>
public class Alert {
	public string strMessage;
	public float tDuration;
	public Color color;

	public Alert(string strMessage, float tDuration, Color color) {
		this.strMessage = strMessage;
		this.tDuration = tDuration;
		this.color = color;
	}
}
