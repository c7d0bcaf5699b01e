using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A team's spawn point in the arena (csArena.redSpawner / blueSpawner): it places the units at the
/// match start and revives the dead after their delay. A unit is placed in a row beside the
/// spawner by its order. When a dead unit's delay is over, its owner (the sync sender, or anyone
/// offline) sends NetEvent.Revive, and every peer revives it here through Revive.
/// </summary>
public class csSpawner : MonoBehaviour {
	public float fSpacing = 8;			// between the units of the row

	class Waiting {
		public csUnitBase unit;
		public int order;
		public DateTime tRevive;
		public bool bAsked;				// its Revive is on the way
	}
	List<Waiting> starting = new List<Waiting>();	// taken by SpawnAt, placed by BatchDelivery
	List<Waiting> dead = new List<Waiting>();		// revived when tRevive has passed

	/// <summary>Revives a dead unit after fDelay seconds (csArena.OnSomeoneDead).</summary>
	public static csSpawner Spawn(ref csSpawner sp, csUnitBase unit, float fDelay) {
		Waiting w = new Waiting();
		w.unit = unit;
		w.order = unit.nOrder;
		w.tRevive = DateTime.UtcNow.AddSeconds(fDelay);
		sp.dead.RemoveAll(delegate(Waiting x) { return x.unit == unit; });
		sp.dead.Add(w);
		return sp;
	}

	/// <summary>Takes a new unit at its place in the spawning order (csArena.InstantiateUnit passes Int32.MaxValue).</summary>
	public void SpawnAt(int order, csUnitBase unit, int n) {
		Waiting w = new Waiting();
		w.unit = unit;
		w.order = order;
		starting.Add(w);
	}

	public void BatchDelivery() {
		foreach (Waiting w in starting) {
			if (w.unit == null) continue;
			Place(w);
			w.unit.enabled = true;
			w.unit.OnRevive();		// alive for its marker (LateUpdate) before its Start, as a revived unit
		}
		starting.Clear();
	}

	/// <summary>Holds back the spawn of a paused player by sec seconds.</summary>
	public void DelaySpawn(int RID, float sec) {
		foreach (Waiting w in dead)
			if (w.unit != null && w.unit.RID == RID) w.tRevive = w.tRevive.AddSeconds(sec);
	}

	/// <summary>Called after a self-inflicted death: the wreck of the last dead unit waits here.</summary>
	public void Reposition() {
		if (dead.Count > 0 && dead[dead.Count - 1].unit != null) Place(dead[dead.Count - 1]);
	}

	/// <summary>NetEvent.Revive for RID.</summary>
	public void Revive(int RID) {
		Waiting w = dead.Find(delegate(Waiting x) { return x.unit != null && x.unit.RID == RID; });
		if (w == null) return;
		dead.Remove(w);
		Place(w);
		w.unit.OnRevive();
	}

	void Update() {
		foreach (Waiting w in dead.ToArray()) {
			if (w.unit == null) {
				dead.Remove(w);
				continue;
			}
			if (w.tRevive > DateTime.UtcNow || w.bAsked || w.unit.isSyncReceiver) continue;
			if (w.unit.isSyncSender) {
				w.bAsked = true;
				csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.Revive, w.unit.RID);
			} else Revive(w.unit.RID);
		}
	}

	void Place(Waiting w) {
		w.unit.transform.position = transform.TransformPoint(new Vector3((w.order % 5 - 2) * fSpacing, 0, -(w.order / 5) * fSpacing));
		w.unit.transform.rotation = transform.rotation;
		if (w.unit.rigidbody && !w.unit.rigidbody.isKinematic) {
			w.unit.rigidbody.velocity = Vector3.zero;
			w.unit.rigidbody.angularVelocity = Vector3.zero;
		}
		w.unit.ClearTrail();
	}
}
