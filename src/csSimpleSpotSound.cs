using UnityEngine;

/// <summary>
/// A one-shot sound at a point: an object with its own AudioSource that removes itself when the
/// clip ends. Nothing is made while effects are off (csMobileHelper.bEffect).
/// </summary>
public class csSimpleSpotSound : MonoBehaviour
{
	public static csSimpleSpotSound Create(Vector3 position, AudioClip clip, float fDistance)
	{
		if( !csMobileHelper.bEffect || clip == null ) return null;

		GameObject go = new GameObject("SpotSound:" + clip.name);
		go.transform.position = position;
		AudioSource source = go.AddComponent<AudioSource>();
		source.clip = clip;
		source.maxDistance = fDistance;
		source.Play();
		Destroy(go, clip.length);

		return go.AddComponent<csSimpleSpotSound>();
	}

	/// <summary>
	/// A UI sound from Resources "Sound/"+strName, played at the main camera.
	/// </summary>
	public static csSimpleSpotSound Create(string strName)
	{
		if( !csMobileHelper.bEffect ) return null;

		Vector3 position = Camera.main != null ? Camera.main.transform.position : Vector3.zero;
		return Create(position, (AudioClip)Resources.Load("Sound/" + strName), 500f);
	}
}
