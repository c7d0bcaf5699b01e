using System.IO;
using UnityEngine;

/// <summary>
/// The synced state of a unit in a match (position, rotation, velocity), interpolated on the
/// receivers between commits. Base of csDestructable. The stream: the position (3 floats), the
/// rotation (4 halves with bQuaternion, else the yaw as 1 half), the velocity (3 halves); the
/// subclasses write theirs after it. A receiver moves from where it is to where the sender will
/// be one constSyncDuration later (_sP to _eP, at _cV); a paused stream neither goes out nor moves.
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

	Quaternion _sR, _eR;					// interpolation start and end rotation
	Vector3 posLast;						// the position at the last FixedUpdate (sender)
	Vector3 posCommitted;
	Quaternion rotCommitted;

	public override void Start() {
		base.Start();
		ClearTrail();
	}

	public void EnableSync(csSyncBase root) {
		syncRoot = root;
		ClearTrail();
	}

	public override void FixedUpdate() {
		if (isSyncReceiver) {
			if (!isSyncPaused) {
				float t = (Time.time - lastSynchronizationTime) / constSyncDuration;
				transform.position = Vector3.Lerp(_sP, _eP, t);
				transform.rotation = Quaternion.Lerp(_sR, _eR, t);
				if (isDynamic && rigidbody) rigidbody.velocity = _cV;
			}
		} else if (Time.deltaTime > 0) {
			_cV = (isDynamic && rigidbody) ? rigidbody.velocity : (transform.position - posLast) / Time.deltaTime;
			posLast = transform.position;
		}
		_velocity = _cV.magnitude;
		acc_moved += _velocity * Time.deltaTime;
		base.FixedUpdate();
	}

	/// <summary>Stands the object where it is now: nothing left to interpolate, no velocity.</summary>
	public void ClearTrail() {
		_sP = _eP = posLast = transform.position;
		_sR = _eR = transform.rotation;
		_cV = Vector3.zero;
	}

	public override bool IsSyncRequired() {
		return transform.position != posCommitted || transform.rotation != rotCommitted;
	}

	public override void OnCommitted() {
		posCommitted = transform.position;
		rotCommitted = transform.rotation;
	}

	public override void SyncWrite(ref BinaryWriter bw) {
		csNetEventHelper.WriteVector3(ref bw, transform.position);
		if (bQuaternion) csNetEventHelper.WriteQuaternion(ref bw, transform.rotation);
		else bw.Write(csNetwork.Float2Half(transform.eulerAngles.y));
		csNetEventHelper.WriteHalf3(ref bw, _cV);
	}

	/// <summary>Read by the receivers; the sender, which gets its own stream back, skips it.</summary>
	public virtual void SyncRead(ref csNetwork.typeSerialized sync) {
		if (!isSyncReceiver) {
			sync.Skip(sync.Length);
			return;
		}
		Vector3 pos = sync.GetVector3();
		if (bQuaternion) _eR = new Quaternion(sync.GetHalf(), sync.GetHalf(), sync.GetHalf(), sync.GetHalf());
		else {
			Vector3 euler = transform.eulerAngles;
			_eR = Quaternion.Euler(euler.x, sync.GetHalf(), euler.z);
		}
		_cV = new Vector3(sync.GetHalf(), sync.GetHalf(), sync.GetHalf());
		_sP = transform.position;
		_sR = transform.rotation;
		_eP = pos + _cV * constSyncDuration;
		lastSynchronizationTime = Time.time;
	}
}
