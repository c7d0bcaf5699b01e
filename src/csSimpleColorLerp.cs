using UnityEngine;

/// <summary>
/// Eases the renderer's colour toward onColor while on and toward offColor while off. With
/// tAutoFlash above zero it flips on every tAutoFlash seconds; setting it back to zero turns it
/// off.
/// </summary>
public class csSimpleColorLerp : MonoBehaviour
{
	public bool on = false;
	public Color onColor = Color.white;
	public Color offColor = new Color(1f, 1f, 1f, 0f);
	public float speed = 5f;
	public float tAutoFlash = 0f;

	Color color;
	float tFlash = 0f;
	bool bFlashing = false;

	void Start()
	{
		color = on ? onColor : offColor;
	}

	void Update()
	{
		if( tAutoFlash > 0f ) {
			bFlashing = true;
			tFlash += Time.deltaTime;
			if( tFlash >= tAutoFlash ) {
				tFlash = 0f;
				on = !on;
			}
		} else if( bFlashing ) {
			bFlashing = false;
			tFlash = 0f;
			on = false;
		}

		color = Color.Lerp(color, on ? onColor : offColor, speed * Time.deltaTime);
		if( renderer ) renderer.material.color = color;
	}

	public Color GetColor()
	{
		return color;
	}
}
