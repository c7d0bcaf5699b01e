using UnityEngine;

/// <summary>
/// A button on its own collider: a touch (or mouse press) that begins on it calls OnDown, its end
/// calls OnUp, and OnClick when it also ends on it. The default click reports id to handler.
/// </summary>
public class csSimpleButton : csMobileHelper {
	/// <summary>
	/// Set while the wait overlay is up (csGame.ShowWait); buttons that honour it check it in their
	/// own OnClick.
	/// </summary>
	public static bool block = false;

	public csMobileHelper handler;
	public int id;
	public csSimpleColorLerp react;

	bool bPressed = false;
	int idFinger;

	protected virtual void OnDown()
	{
		if( react ) react.on = true;
	}

	protected virtual void OnUp()
	{
		if( react ) react.on = false;
	}

	protected virtual void OnClick()
	{
		if( handler )
			handler.OnClick(id, this);
	}

	public virtual void Update()
	{
		if( Input.touchCount > 0 ) {
			foreach( Touch touch in Input.touches ) {
				switch( touch.phase ) {
				case TouchPhase.Began:
					if( !bPressed && IsHit(touch.position) ) {
						bPressed = true;
						idFinger = touch.fingerId;
						OnDown();
					}
					break;
				case TouchPhase.Ended:
				case TouchPhase.Canceled:
					if( bPressed && touch.fingerId == idFinger ) {
						bPressed = false;
						OnUp();
						if( touch.phase == TouchPhase.Ended && IsHit(touch.position) )
							OnClick();
					}
					break;
				}
			}
		} else {
			if( Input.GetMouseButtonDown(0) && !bPressed && IsHit(Input.mousePosition) ) {
				bPressed = true;
				OnDown();
			} else if( Input.GetMouseButtonUp(0) && bPressed ) {
				bPressed = false;
				OnUp();
				if( IsHit(Input.mousePosition) )
					OnClick();
			}
		}
	}

	/// <summary>
	/// True when the nearest collider under the screen point is this button's own.
	/// </summary>
	bool IsHit(Vector2 position)
	{
		if( collider == null || Camera.main == null ) return false;

		Ray ray = Camera.main.ScreenPointToRay(position);
		RaycastHit hit;
		return Physics.Raycast(ray, out hit, float.PositiveInfinity) && hit.collider == collider;
	}
}
