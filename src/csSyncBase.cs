using System.IO;
using UnityEngine;

/// <summary>
/// A component that owns a sync stream in a match: the unit state (csSyncObject) or the local
/// player's control (csControl, syncType 4). The sender commits its state through SyncWrite every
/// constSyncDuration seconds when IsSyncRequired (at once after ExpireSync, always when forced);
/// the room gets it through csNetEventHelper.SyncObject and the peers read it back.
/// </summary>
public class csSyncBase : csMobileHelper {
	public int RID;
	public bool isClient;				// true: this peer only receives the stream

	protected int syncType = (int)csNetEventHelper.NetEvent.NetStream;
	protected csSyncBase syncRoot;		// set by EnableSync (units) or csControl.InstallUnit
	protected float constSyncDuration = 0.25f;	// seconds between commits
	protected bool isSyncPaused;
	float tNextCommit;					// Time.time of the next commit allowed

	public bool isSyncObject { get { return syncRoot != null; } }
	public bool isSyncSender { get { return isSyncObject && !isClient; } }
	public bool isSyncReceiver { get { return isSyncObject && isClient; } }

	public void PauseSync() {
		isSyncPaused = true;
	}

	public void ResumeSync() {
		isSyncPaused = false;
	}

	/// <summary>Lets the next _CommitSync go out without waiting for constSyncDuration.</summary>
	public void ExpireSync() {
		tNextCommit = 0;
	}

	/// <summary>Sends the state through SyncWrite when IsSyncRequired (or always when bForce), then OnCommitted.</summary>
	public void _CommitSync(bool bForce) {
		if (!isSyncSender || isSyncPaused) return;
		if (!bForce && (Time.time < tNextCommit || !IsSyncRequired())) return;
		MemoryStream ms = new MemoryStream();
		BinaryWriter bw = new BinaryWriter(ms);
		SyncWrite(ref bw);
		csNetEventHelper.SyncObject(RID, (byte)syncType, ms.ToArray());
		OnCommitted();
		tNextCommit = Time.time + constSyncDuration;
	}

	public virtual void FixedUpdate() {
		_CommitSync(false);
	}

	public virtual bool IsSyncRequired() {
		return false;
	}

	public virtual void OnCommitted() {
	}

	public virtual void SyncWrite(ref BinaryWriter bw) {
	}
}
