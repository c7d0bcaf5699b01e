using System;
using System.IO;
using UnityEngine;

/// <summary>
/// A component that owns a sync stream in a match: the unit state (csSyncObject) or the local
/// player's control (csControl, syncType 4). The sender commits its state through SyncWrite; the
/// peers read it back. The roles are plain and work now; the commit itself is issue 12.
/// </summary>
public class csSyncBase : csMobileHelper {
	public int RID;
	public bool isClient;				// true: this peer only receives the stream

	protected int syncType = (int)csNetEventHelper.NetEvent.NetStream;
	protected csSyncBase syncRoot;		// set by EnableSync (units) or csControl.InstallUnit
	protected float constSyncDuration;	// seconds between commits
	protected bool isSyncPaused;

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
		throw new NotImplementedException("issue 12: expire the commit timer of the sync stream");
	}

	/// <summary>Sends the state through SyncWrite when IsSyncRequired (or always when bForce), then OnCommitted.</summary>
	public void _CommitSync(bool bForce) {
		throw new NotImplementedException("issue 12: commit the sync stream (csNetEventHelper.SyncObject with syncType)");
	}

	public virtual bool IsSyncRequired() {
		throw new NotImplementedException("issue 12: tell whether the synced state changed since the last commit");
	}

	public virtual void OnCommitted() {
		throw new NotImplementedException("issue 12: remember the committed state");
	}

	public virtual void SyncWrite(ref BinaryWriter bw) {
		throw new NotImplementedException("issue 12: write the synced state");
	}
}
