/*
 * Base MonoBehaviour that provides shared sound flags, audio playback gated on bEffect, animation
 * playback in either direction, raycast checks against UI on one layer, and GUI scaling from an
 * 800 by 480 reference screen.
 */
using UnityEngine;

public class csMobileHelper : MonoBehaviour
{
	public static float  DefaultScreenWidth = 800; // 640 480의 경우에는 본래의 아이폰과 copmatible되지 않는다. 787 480을 비율 1:3/5 1:1.65842로
	public static float  DefaultScreenHeight = 480;

	public static bool bMusic = true;
	public static bool bEffect = true;
	public static bool bVibration = true;

	public virtual void Start()
	{
		if ( audio != null && bEffect ) {
			audio.Play ();	
		}
	}
	
	void OnEnable()
	{
		// Replays on re-enable only for objects tagged Reusable whose audio is not already
		// playing.
		if (audio != null && bEffect && ! audio.isPlaying && CompareTag("Reusable"))
			audio.Play();
	}

	public virtual bool OnClick(int idButton, object param = null)
	{
		return true;
	}
	
	public void PlayOneShot(AudioClip effect) 
	{
		if (audio != null && bEffect)
			audio.PlayOneShot(effect);
	}
	
	public static void ShowAnimation(string strGameObject, string strAnimation, bool bForward = true)
	{
		GameObject go = GameObject.Find(strGameObject);
		ShowAnimation(go, strAnimation, bForward);
	}
	
	public static void ShowAnimation(GameObject go, string strAnimation, bool bForward = true)
	{
		AnimationState a = go.animation[strAnimation];
		
		if( bForward )
		{
			a.speed = 1;
			a.time = 0;
		}
		else
		{
			// Reverse playback starts at the clip's end with speed -1; Blend is used instead of
			// Play when a clip is already running.
			a.speed = -1;
			a.time = a.length;
		}
		
		if( go.animation.isPlaying )
			go.animation.Blend(strAnimation);
		else
			go.animation.Play(strAnimation);
	}

	// center 위치의 3D object보다 앞에 있는지 검사
	public static bool IsBehindStaticUI(Vector3 position) // WindowBase도 있어서 layer로 필터
	{
		Ray rayTest = Camera.main.ScreenPointToRay(position);
		RaycastHit hit;
		// Mask 256 is 1 << 8, so only colliders on layer 8 are hit.
		if( Physics.Raycast(rayTest, out hit, float.PositiveInfinity, 256) )
		{
			return hit.point.z < position.z; // 그 사이에 3D object가 있으면 true
		}
		else
			return false;
	}

	public static bool IsThereStaticUI(Vector2 position)
	{
		Ray rayTest = Camera.main.ScreenPointToRay(position);
		return Physics.Raycast(rayTest, float.PositiveInfinity, 256);
	}

	public void SetGUIMatrix()
	{
		// Example: a 1600 by 960 screen gives sx = sy = 2, so GUI laid out for 800 by 480 fills
		// it.
		float sy = Screen.height / DefaultScreenHeight;
		float sx = Screen.width / DefaultScreenWidth;
		
		GUI.matrix = Matrix4x4.TRS (Vector3.zero, Quaternion.identity, new Vector3(sx, sy, 1));
	}
}
