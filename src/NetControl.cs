/*
 * Reads a remote unit's two joystick axes from a sync packet, turning each signed byte into a
 * value from -1 to 1.
 */
using UnityEngine;

public class NetControl : interfaceControl {
	public float horizontal { get; set; }
	public float vertical { get; set; }
	public csUnitBase unitNewTarget { get; set; }

	public void SyncFrom(ref csNetwork.typeSerialized sync) {
		horizontal = (sbyte)sync.GetByte() / 127f;
		vertical = (sbyte)sync.GetByte() / 127f;
	}


}
