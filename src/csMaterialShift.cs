/*
 * Scrolls a renderer's main texture by moving its offset. Start applies fXPos and fYPos, and each
 * frame Update adds velocity times frame time; for example, fVX 0.5 at 60 fps adds about 0.0083
 * per frame.
 */
using UnityEngine;

public class csMaterialShift : MonoBehaviour
{
	public float fXPos = 0;
	public float fYPos = 0;
	public float fVX = 0;
	public float fVY = 0;

	void Start()
	{
		SetPos(fXPos, fYPos);
	}

	public void SetPos(float x, float y)
	{
		renderer.material.mainTextureOffset = new Vector2(x, y);
	}

	public void SetMaterial(Material mat)
	{
		renderer.material = mat;
	}

	public void SetVelocity(float vx, float vy)
	{
		fVX = vx;
		fVY = vy;
	}

	public virtual void Update()
	{
		renderer.material.mainTextureOffset = new Vector2(renderer.material.mainTextureOffset.x + fVX * Time.deltaTime, 
														  renderer.material.mainTextureOffset.y + fVY * Time.deltaTime);
	}	
}
