/*
 * Relays two animation-event callbacks unchanged to the csNuker held in nk.
 */
using UnityEngine;

public class csAniTrigger : MonoBehaviour {
	
	public csNuker nk;

    public void OnReady2Shoot()
    {
        nk.OnReady2Shoot();
    }

    public void OnReady2Run()
    {
        nk.OnReady2Run();
    }

}
