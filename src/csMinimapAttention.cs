using UnityEngine;

/// <summary>
/// Plays a one-shot minimap pulse: focus grows toward scale 150 at 100 units per second while its
/// red tint fades, and the whole object is destroyed once it is nearly full size.
/// </summary>
public class csMinimapAttention : csMobileHelper
{
    public Transform focus;

	// Update is called once per frame
	public void Update ()
    {
        if (focus.gameObject.activeSelf)
        {
            focus.localScale = Vector3.MoveTowards(focus.localScale, Vector3.one * 150, Time.deltaTime * 100);
            float normalX = focus.localScale.x / 150;
            focus.renderer.material.SetColor("_TintColor", new Color(1 - normalX, 0, 0, 1));
            
            if (normalX > 0.99f)
            {
                Destroy(gameObject);
            }
        }

	}
}
