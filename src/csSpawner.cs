using System;
using UnityEngine;

/// <summary>
/// A team's spawn point in the arena (csArena.redSpawner / blueSpawner): it places the units at the
/// match start and revives the dead after their delay. Issue 13.
/// </summary>
public class csSpawner : MonoBehaviour {

	/// <summary>Revives a dead unit after fDelay seconds (csArena.OnSomeoneDead).</summary>
	public static csSpawner Spawn(ref csSpawner sp, csUnitBase unit, float fDelay) {
		throw new NotImplementedException("issue 13: revive a dead unit after its delay");
	}

	/// <summary>Takes a new unit at its place in the spawning order (csArena.InstantiateUnit passes Int32.MaxValue).</summary>
	public void SpawnAt(int order, csUnitBase unit, int n) {
		throw new NotImplementedException("issue 13: take a unit at the match start");
	}

	public void BatchDelivery() {
		throw new NotImplementedException("issue 13: place the units taken by SpawnAt");
	}

	/// <summary>Holds back the spawn of a paused player by sec seconds.</summary>
	public void DelaySpawn(int RID, float sec) {
		throw new NotImplementedException("issue 13: delay a pending spawn");
	}

	/// <summary>Called after a self-inflicted death.</summary>
	public void Reposition() {
		throw new NotImplementedException("issue 13: reposition after a self-inflicted death");
	}

	/// <summary>NetEvent.Revive for RID.</summary>
	public void Revive(int RID) {
		throw new NotImplementedException("issue 13: revive a unit");
	}
}
