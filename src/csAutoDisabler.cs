using UnityEngine;

public class csAutoDisabler : MonoBehaviour {
	public float tAlive;
	public float tOrg;

	public Color fromColor;
	public Color toColor;

	public void SetAliveTime(float t) {
		// The countdown runs on Time.deltaTime, which the time scale already scales.
		tOrg = tAlive = t;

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
