using System;
using UnityEngine;

/// <summary>
/// The synced state of a unit in a match (position, rotation, velocity), interpolated on the
/// receivers between commits. Base of csDestructable. The interpolation and the transform in the
/// stream are issue 12.
/// </summary>
public class csSyncObject : csSyncBase {
	public bool isDynamic;					// moved by its rigidbody
	public float acc_moved;					// distance moved in the match
	public float _velocity;					// current speed
	public float minRotationRadius;			// turning circle, for csControl's navigation

	protected float maxAngle;				// steering angle at full stick
	protected bool bQuaternion;				// full rotation in the stream, not the yaw alone
	protected float lastSynchronizationTime;	// Time.time of the last read
	protected Vector3 _sP, _eP, _cV;		// interpolation start, end and velocity

	public void EnableSync(csSyncBase root) {
		syncRoot = root;
	}

	public virtual void FixedUpdate() {
		if (!isSyncObject) return;
		throw new NotImplementedException("issue 12: commit on the sender, interpolate on the receivers");
	}

	public void ClearTrail() {
		if (!isSyncObject) return;
		throw new NotImplementedException("issue 12: clear the interpolation trail");
	}

	public virtual void SyncRead(ref csNetwork.typeSerialized sync) {
		throw new NotImplementedException("issue 12: read the synced transform");
	}
}
