using UnityEngine;

public class csAutoDisabler : MonoBehaviour {
	public float tAlive;
	public float tOrg;

	public Color fromColor;
	public Color toColor;

	public void SetAliveTime(float t) {
		// The countdown is scaled by the time scale at the moment it is set, so it runs in step
		// with Time.deltaTime, which is scaled too.
		tOrg = tAlive = t * Time.timeScale;

	}

	void Update() {
		if (tOrg == 0) {
			return;
		}
		tAlive -= Time.deltaTime;
		this.renderer.material.color = Color.Lerp(fromColor, toColor, 1 - tAlive / tOrg);

		if (tAlive < 0) {
			tOrg = 0;
		}
	}
}
