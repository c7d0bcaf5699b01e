// Controller of csUnitBase
using UnityEngine;
using System.IO;
using System;
using Object = UnityEngine.Object;

#region Control objects




/// <summary>
/// Turns touch input on the HUD into the local unit's steer and drive axes, skill button presses
/// and camera commands. While auto navigation is engaged, the axes come from following a NavMesh
/// path instead. On each sync the axes are sent as two signed bytes.
/// </summary>
public class csControl : csSyncBase, interfaceControl {
	#region Inner enums&delegates
	public enum From { Local, Network, AI, Wander };
	public delegate void OnMinimap_Clicked(Vector3 pos);
	#endregion

	/// <summary>
	/// Within this class it is read only by IsLocal and IsNetwork.
	/// </summary>
	public From connection;
	/// <summary>
	/// Holds the jog axes, x to steer and y to drive. Each is -1, 0 or 1 after MakeGrid, and z
	/// stays 0.
	/// </summary>
	private Vector3 lastRelativeMousePosition;
	/// <summary>
	/// Snaps a value to -1, 0 or 1: anything within ±margin becomes 0, and anything else becomes
	/// its sign. For example, 0.28 with margin 0.25 gives 1, and -0.2 gives 0.
	/// </summary>
	private float MakeGrid(float v, float margin) {
		if (Mathf.Abs(v) <= margin) {
			return 0;
		}
		return Mathf.Sign(v);
	}

	/// <summary>
	/// Each finger id is -1 while no finger owns that control. UpdateTouch claims them on Began and
	/// frees them on Ended or Canceled, and OnReleaseCam frees the drag id.
	/// </summary>
	private int fidJOG = -1; // JOG Finger ID
	private int fidCamLock = -1; // camera finger id
	private int fidDragCam = -1; // camera drag finger id
	/// <summary>
	/// Button tints used by SetCoolTime for a multi-charge skill: the first when charges remain,
	/// the second when none are left.
	/// </summary>
	private Color colorAvail = new Color(0, 0.5f, 0);
	private Color colorEmpty = new Color(0.25f, 0.25f, 0.25f);
	public Collider colJOG;
	public Collider colAutoFire;
	public Collider colCamLock;
	public Collider colMap;
	public Collider colTeam;

	public Animation aniPlayerInfoToggle;
	public Animation aniMiniMapPopup;

	public Transform objsMiniMap;

	/// <summary>
	/// Index j is the slot number sent by PushButton. The first three slots get skill textures in
	/// InstallUnit and block rings in BlockSkills. Slot 2 is the one XtraEnable toggles, and
	/// numButtons runs parallel to this array.
	/// </summary>
	public Collider[] colButtons;
	public csMsText[] numButtons;

	public Camera unitCam;
	public csUnitBase myUnit;

	/// <summary>
	/// Shared by all instances and loaded once in Awake. It is indexed by a unit's typeAux values,
	/// and entry 0 is what XtraEnable shows when disabled.
	/// </summary>
	public static Object[] texSkills;

	// JOG Properties
	private void UpdateTouch() {
		RaycastHit hit;
		Ray touchRay;
		// Touches are handled in order. A ray hit on layer 8 goes first to the jog pad, then, on
		// Began, to the skill buttons, minimap, team, cam-lock or auto-fire colliders. A Began
		// outside static UI may start a camera drag and pick a target, and Ended or Canceled
		// releases whatever control that finger held.
		for (int i = 0; i < Input.touchCount; i++) {
			Touch t = Input.GetTouch(i);

			if (t.phase == TouchPhase.Began || t.phase == TouchPhase.Moved) {
				touchRay = Camera.main.ScreenPointToRay(t.position);
				// Controls are found only on layer 8. The camera drag and target code below runs
				// whether or not this ray hits.
				if (Physics.Raycast(touchRay, out hit, Mathf.Infinity, 1 << 8)) {
					if (colJOG != null && hit.collider == colJOG) {
					// A moving finger steers only if it is the finger that claimed the pad, while
					// any new touch on the pad takes it over.
					if (fidJOG == t.fingerId || t.phase == TouchPhase.Began) {
						fidJOG = t.fingerId;
						Vector3 offset = hit.point - colJOG.bounds.center;

						// The offset is divided by the pad's half size, so the pad edges are ±1.
						// For example, a hit 0.6 extents right of center gives moment.x 0.6.
						Vector2 moment = new Vector2(offset.x / colJOG.bounds.extents.x, offset.y / colJOG.bounds.extents.y);

						if (bAutoEngaged) {
							CancelAutoNavigation();
						}

						// In don't-stop mode only the dominant axis is updated and the other keeps
						// its previous value. For example, an offset of (0.5, 0.9) changes only y.
						if (csGame.bDontStopMode) {
							// Don't forget vector y
							if (Mathf.Abs(offset.x) < Mathf.Abs(offset.y)) {
								lastRelativeMousePosition.y = MakeGrid(moment.y, 0.3f);
							}
							else {
								lastRelativeMousePosition.x = MakeGrid(moment.x, 0.3f);
							}
						}
						else {
							lastRelativeMousePosition.x = MakeGrid(moment.x, 0.25f);
							lastRelativeMousePosition.y = MakeGrid(moment.y, 0.25f);
						}
							// The continue keeps a jog touch from also being treated as a button,
							// a target pick or a camera drag.
							ExpireSync();
						continue;
					}
				}
				if (t.phase == TouchPhase.Began) {
					// Buttons fire only on Began, so holding a finger does not repeat a press.
					for (int j = 0; j < colButtons.Length; j++) {
						if (hit.collider == colButtons[j]) {
							csNetEventHelper.PushButton(myUnit, j);
							break;
						}
					}
					if (hit.collider == colMap) {
						OnClickMiniMap(hit.point);
					}
					else if (hit.collider == colTeam) {
						OnClickTeam();
					}
					else if (hit.collider == colCamLock) {
						OnPressCamLock(true);
						// This finger is remembered so that its release turns the lock off again.
						fidCamLock = t.fingerId;
					}
					else if (hit.collider == colAutoFire) {
						OnPressAutoFire();
					}
				}
				}
				// Only a finger arriving while no drag is active becomes the drag finger, and its
				// start point is the pivot for the later drag deltas.
				if (t.phase == TouchPhase.Began && !csMobileHelper.IsThereStaticUI(t.position)) {
					if (fidDragCam == -1) {
						fidDragCam = t.fingerId;
						pivotCam = t.position;
					}
					csUnitBase unitOld = unitNewTarget;
					// Searches within a fifth of the camera width. Tapping the unit that is
					// already selected clears the selection, and OnTargetChanged is called either
					// way.
					csUnitBase unitNew = csArena.theArena.FindTargetByScreenPoint(t.position, unitCam.pixelWidth/5);

					if (unitNew != null) {
						if (unitOld == unitNew) {
							unitNewTarget = null;
						}
						else {
							unitNewTarget = unitNew;
						}
						OnTargetChanged(unitNewTarget);
						continue;
					}
				}
				if (t.phase == TouchPhase.Moved && t.fingerId == fidDragCam) {
					Vector2 xyMouse = t.position - pivotCam;
					// Horizontal drag maps to ±180: dragging a third of the screen width gives
					// 540/3 = 180. Vertical drag is dropped.
					xyMouse.x = Mathf.Clamp(540f*xyMouse.x/unitCam.pixelWidth, -180, 180);
					xyMouse.y = 0;
					OnDragCam(xyMouse);
				}
			}
			
			// Release is matched by finger id, so a lifted finger that owns no control changes
			// nothing here.
			if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) {
				if (t.fingerId == fidJOG) {
					lastRelativeMousePosition = Vector3.zero;

					fidJOG = -1;
					// In normal mode a release commits the zeroed axes at once and broadcasts
					// Stop. In don't-stop mode no Stop is sent, and ExpireSync is called instead.
					if (!csGame.bDontStopMode) {
						_CommitSync(false);
						csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.Stop, RID);
					}
					else {
						ExpireSync();
					}
				}
				else if (t.fingerId == fidCamLock) {
					fidCamLock = -1;
					OnPressCamLock(false);
				}
				else if (t.fingerId == fidDragCam) {
					OnReleaseCam();
				}
			}
		}
	}
	/// <summary>
	/// Distance for the obstacle sweeps in Navigate; NavigateTo sets it to the unit's radius.
	/// </summary>
	private float SweepTestRange = 5f;
	/// <summary>
	/// While auto navigation is engaged, both getters return Navigate's Nav_T (drive) and Nav_A
	/// (steer) instead of the jog values. SyncWrite reads them through these getters.
	/// </summary>
	public float vertical {
		get {
			if (bAutoEngaged) {
				return Nav_T;
			}
			return lastRelativeMousePosition.y;
		}
	}
	public float horizontal {
		get {
			if (bAutoEngaged) {
				return Nav_A;
			}
			return lastRelativeMousePosition.x;
		}
	}

	/// <summary>
	/// tPercent drives the shader's _Ratio. Single-charge skills hide the counter, while
	/// multi-charge skills show the count and turn grey at zero.
	/// </summary>
	public void SetCoolTime(int i, float tPercent, int nCount, int nMax) {
		colButtons[i].renderer.material.SetFloat("_Ratio", tPercent);

		if (nMax == 1) {
			numButtons[i].gameObject.SetActive(false);
		} else {
			colButtons[i].renderer.material.color = nCount > 0 ? colorAvail : colorEmpty;
			numButtons[i].UpdateText(nCount.ToString());
		}
	}

	/// <summary>
	/// Slot 2 is drawn full when enabled. Disabling also resets its texture to texSkills[0] and
	/// empties the ratio.
	/// </summary>
	public void XtraEnable(bool bEnable) {
		if (bEnable) {
			colButtons[2].renderer.material.SetFloat("_Ratio", 1f);
		} else {
			colButtons[2].renderer.material.mainTexture = (Texture2D)texSkills[0];
			colButtons[2].renderer.material.SetFloat("_Ratio", 0f);
		}
	}

	/// <summary>
	/// Starts the slot's csAutoDisabler color fade over tLeft seconds.
	/// </summary>
	public void SetSkillActivateTime(int i, float tLeft) {
		colButtons[i].transform.GetComponent<csAutoDisabler>().SetAliveTime(tLeft);
	}

	/// <summary>
	/// Puts a block ring on each of the first three slots, offset by -2 on local z, and destroys it
	/// after tBlock seconds.
	/// </summary>
	public void BlockSkills(float tBlock) {
		for (int i = 0; i < 3; i++) {
			GameObject goBlockRing = (GameObject)Instantiate(pfSkillBlock);
			goBlockRing.transform.parent = colButtons[i].transform;
			goBlockRing.transform.localPosition = new Vector3(0, 0, -2);
			Destroy(goBlockRing, tBlock);
		}
	}



	/// <summary>
	/// Set while GetCoorinate is waiting for a location, so the next minimap tap goes to this
	/// callback instead of starting navigation.
	/// </summary>
	private OnMinimap_Clicked OnLocated;

	Vector3 MiniMap2World(Vector3 posMiniMap) {
		// For example, outside TD mode a tap at the map's right edge and vertical center gives
		// offset.x equal to extents.x, so start is x 400, z 200.
		Vector3 offset = posMiniMap - colMap.bounds.center;
		Vector3 start;
		// Maps the minimap hit to world space as ±200 around the map center, then casts down from
		// a height of 50 onto the ground. In this mode x is clamped to 0–100, and z is based at 200.
		// A miss returns the default hit point.
		if (csTDControl.theTD) {
			start = new Vector3(Mathf.Clamp(offset.x * 200f / colMap.bounds.extents.x + 50, 0, 100), 50f, offset.y * 200f / colMap.bounds.extents.y + 200f);
		} else {
			start = new Vector3(offset.x * 200f / colMap.bounds.extents.x + 200, 50f, offset.y * 200f / colMap.bounds.extents.y + 200);
		}

		RaycastHit hit;
		// Only the Ground layer counts, and the ray spans from height 50 down to -50.
		Physics.Raycast(new Ray(start, Vector3.down), out hit, 100f, 1 << (int)csUnitBase.Layer.Ground);
		return hit.point;
	}

	/// <summary>
	/// Returns false if a request is already pending, so only one callback can wait. Otherwise it
	/// shows the minimap popup and help text until CancelMinimap.
	/// </summary>
	public bool GetCoorinate(csControl.OnMinimap_Clicked callback) {
		if (OnLocated != null) {
			return false;
		}
		OnLocated = callback;
		csMobileHelper.ShowAnimation(aniMiniMapPopup.gameObject, "Minimap Popup", true);
		colMap.transform.FindChild("msText:NukeHelp").gameObject.SetActive(true);
		return true;
	}

	/// <summary>
	/// Does nothing when no request is pending. After a tap delivers its point, OnClickMiniMap
	/// calls it to hide the popup.
	/// </summary>
	public void CancelMinimap() {
		if (OnLocated == null) {
			return;
		}

		OnLocated = null;
		csMobileHelper.ShowAnimation(aniMiniMapPopup.gameObject, "Minimap Popup", false);
		colMap.transform.FindChild("msText:NukeHelp").gameObject.SetActive(false);
	}

	/// <summary>
	/// Runs one navigation step and commits the sync immediately, outside the per-frame Update.
	/// </summary>
	public void ManualNavigation() {
		if (bAutoEngaged) {
			Navigate();
			_CommitSync(false);
		}
	}

	private void FindNextDestination() {
		// Random.Range with integer bounds excludes the maximum, so this picks one of 2 × 4 track
		// positions.
		Vector3 vRand = csArena.theArena.GetTrackPosition(UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 4), true);
		bAutoEngaged = true;
		txtSpeed.UpdateText("Auto");

		CalculatePath(myUnit.navCenter, vRand);
	}

	/// <summary>
	/// One steering step. Nav_A is the steer (-1, 0 or 1) and Nav_T the drive: -1 reverses, 0 goes
	/// forward while turning, and 1 goes forward without stopping. It turns the flat angle between
	/// the unit's facing and the next corner into a steer, then handles reversing out of tight
	/// spots and sweeping ahead for obstacles.
	/// </summary>
	private void Navigate() {
		
		Vector3 vDiff = FollowPath(myUnit);
		if (!bAutoEngaged) return;		// the last corner was reached
		float angle;
		Vector3 axis;
		RaycastHit hitMe;
		Vector3 vTo = vDiff, vFrom = myUnit.transform.forward;
		vTo.y = 0;
		vFrom.y = 0;
		// ToAngleAxis gives the angle in degrees, and the sign of axis.y tells which side to turn.
		Quaternion.FromToRotation(vFrom, vTo).ToAngleAxis(out angle, out axis);
				

		if ((int)angle == 1) {
			Nav_A = 0;
		} else {
			// The steer grows by one unit per 20 degrees, so a 10 degree error gives 0.5, which
			// MakeGrid later rounds to 1. Anything up to 6 degrees (0.3) becomes 0.
			Nav_A = Mathf.Sign(axis.y) * Mathf.Clamp(angle / 20, -1f, 1f);
		}

		if (angle > 175 && angle < 185) {
			Nav_A = 1;
		}

		// Angles past 180 are folded back, and the steer direction is flipped to match.
		if (angle > 180) {
			angle = 360 - angle;
			Nav_A = -Nav_A;
		}
		Nav_A = MakeGrid(Nav_A, 0.3f);

		// While reversing, if still turning it keeps reversing with the steer inverted, unless the
		// backward sweep hits something, in which case it switches to forward. Once aligned, it
		// replans to the final corner and drives forward.
		if (Nav_T < 0) {
			if (Nav_A != 0) {
				vFrom.y = -1;
				if (myUnit.minRotationRadius == 0 || !myUnit.rigidbody.SweepTest(-vFrom, out hitMe, SweepTestRange)) {
					Nav_A = -Nav_A;
					return;
				} else {
					Nav_T = 1;
					return;
				}
			} else {
				CalculatePath(myUnit.navCenter, path[path.Length-1]);
				Nav_T = 1;
				Nav_A = 0;
				return;
			}
		}
		

		if (Nav_T >= 0) {
			// Compares squared distances with the squared turning radius. A corner that is inside
			// the turning circle on either side cannot be reached by turning forward. At the last
			// corner the unit reverses; otherwise it replans.
			float Min = myUnit.minRotationRadius * myUnit.minRotationRadius;
			if (vDiff.sqrMagnitude < Min) { // v: Naif NavGoal
				if ((myUnit.transform.right * myUnit.minRotationRadius - vDiff).sqrMagnitude < Min
					|| (-myUnit.transform.right * myUnit.minRotationRadius - vDiff).sqrMagnitude < Min) {
					if (path == null) {
						CancelAutoNavigation();
						return;
					}
					if (nCorner >= path.Length - 1) {
						Nav_A = -Nav_A;
						Nav_T = -1;
						return;
					} else {
						CalculatePath(myUnit.navCenter, path[path.Length-1]);
					}
				}
			}
		}

		// c: Circling Front Check
		if (Nav_T >= 0 && myUnit.minRotationRadius > 0) {
			vFrom.y = 1;
			// If the forward sweep hits while going straight, it replans from the current position
			// and reverses. If it hits while turning, the unit just reverses and keeps its steer.
			if (myUnit.rigidbody.SweepTest(vFrom, out hitMe, SweepTestRange)) {
				if (Nav_A == 0) {
					CalculatePath(myUnit.transform.position, path[path.Length-1]);
					Nav_T = -1;
					Nav_A = 0;
					return;
				} else {
					Nav_T = -1;
					return;
				}
			}
		}

		// Nav_A set

		Nav_T = (Nav_A == 0) ? 1 : 0;
		
		// 0: Go Forward, 1: Go Forward no STOP
		if (Nav_T == 0 && myUnit.ltq < 0) myUnit.ltq = 0;

		return;
	}

	/// <summary>
	/// While not reversing, it skips ahead one corner when the NavMesh ray (area mask 1) to the
	/// following corner is clear. A corner within 6 units (36 squared) counts as reached. Returns
	/// the flat vector to the current corner, or zero with no path, and passing the last corner
	/// cancels navigation.
	/// </summary>
	private Vector3 FollowPath(csUnitBase myUnit) {
		if (path == null) return Vector3.zero;
		
		Vector3 toDestination = Vector3.zero;
		Vector3 vTo = myUnit.navCenter;
		NavMeshHit hitMe;


		if (Nav_T >= 0 && nCorner < path.Length - 1  
			&& !NavMesh.Raycast(vTo, path[nCorner + 1], out hitMe, 1)) {
			nCorner++;
		}
		
		if (path.Length > nCorner) {
			toDestination = path[nCorner] - vTo;
			toDestination.y = 0;
			
			if (toDestination.sqrMagnitude <= 36f) {
				nCorner++;
				if (nCorner >= path.Length) {
					CancelAutoNavigation();
					return toDestination;
				}
				toDestination = path[nCorner] - vTo;
				toDestination.y = 0;
			}
		}
		
		return toDestination;
	}

	/// <summary>
	/// Clears all navigation state, hides the goal marker, stops the unit and broadcasts Stop.
	/// FollowPath and Navigate call it when the route ends.
	/// </summary>
	public void CancelAutoNavigation() {
		bAutoEngaged = false;
		txtSpeed.UpdateText(string.Empty);
		
		path = null;
		nCorner = 0;
		Nav_T = 0;

		if (goNavGoal) goNavGoal.SetActive(false);
		myUnit.Stop();

		csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.Stop, myUnit.RID);
	}

	/// <summary>
	/// Reused by CalculatePath so it is not allocated again on every plan.
	/// </summary>
	private NavMeshPath navPath;
	private GameObject goNavGoal;

	private float Nav_A;
	private float Nav_T;
	private Object pfSkillBlock;

	/// <summary>
	/// Puts pos in front of the remaining corners. When the replan from pos to the final corner
	/// succeeds, nCorner is reset to 0 and the whole new path is copied. For example, 3 new corners
	/// give [pos, c0, c1, c2]. If the replan fails, the corners from nCorner on are kept.
	/// </summary>
	private void InsertPath(Vector3 pos) {
		if (path == null) {
			path = new Vector3[] {pos};
		} else {
			CalculatePath(pos, path[path.Length-1]);
			Vector3[] path_shadow = new Vector3[1+path.Length-nCorner];
			path_shadow[0] = pos;
			Array.Copy(path, nCorner, path_shadow, 1, path.Length-nCorner);

			path = path_shadow;
		}
		nCorner = 0;
	}

	/// <summary>
	/// path holds the corners to follow and nCorner indexes the current one; a null path means
	/// there is no route.
	/// </summary>
	private Vector3[] path;
	private int nCorner;

	/// <summary>
	/// If the straight NavMesh ray to vTo is not blocked, the path is just [vTo]; otherwise a full
	/// NavMesh path is computed. For a partial path, the last corner is set equal to the one before
	/// it. Returns the end point actually used, or NaN on failure, in which case path and nCorner
	/// are left unchanged.
	/// </summary>
	private Vector3 CalculatePath(Vector3 vFrom, Vector3 vTo) {
		NavMeshHit hit;

		if (NavMesh.Raycast(vFrom, vTo, out hit, -1)) {
			if (navPath == null) navPath = new NavMeshPath();
			if (NavMesh.CalculatePath(vFrom, vTo, -1, navPath)) {

				path = navPath.corners;

				if (navPath.status == NavMeshPathStatus.PathPartial) {
					vTo = navPath.corners[navPath.corners.Length - 2];
					path[navPath.corners.Length - 1] = vTo;
				}


			} else {
				Debug.LogError("Find Path failed:From " + vFrom + ":To " + vTo);
				return new Vector3(float.NaN, float.NaN, float.NaN);
			}
		} else {
			path = new Vector3[] { vTo };
		}
		nCorner = 0;

		return vTo;
	}
	public void OnClickTeam() {
		// The hide flag is whether the y component of the team button's rotation quaternion is 0.
		csMobileHelper.ShowAnimation(aniPlayerInfoToggle.gameObject, "TeamInfoHide", colTeam.transform.rotation.y == 0);
	}
	/// <summary>
	/// A pending GetCoorinate request takes the tap and is then cleared. Otherwise the tap starts
	/// auto navigation to that ground point.
	/// </summary>
	void OnClickMiniMap(Vector3 point) {
		// Reverse calculation
		Vector3 start = MiniMap2World(point);

		if (OnLocated != null) {
			OnLocated(start);
			CancelMinimap();
		} else {
			NavigateTo(start);
		}

	}

	/// <summary>
	/// Engages auto navigation before planning, and a NaN result cancels it again. The goal marker
	/// is created once and afterwards moved to the planned end point, which differs from point when
	/// the path is partial.
	/// </summary>
	public void NavigateTo(Vector3 point) {
		bAutoEngaged = true;
		txtSpeed.UpdateText("Auto");

		SweepTestRange = myUnit.fRadius;

		Vector3 vFixed = CalculatePath(myUnit.navCenter, point);
		
		if (float.IsNaN(vFixed.x)) {
			CancelAutoNavigation();
			return;
		}
		
		if (colMap) {
			// Draw NAV_Point
			if (goNavGoal) {
				goNavGoal.SetActive(true);
				goNavGoal.transform.localPosition = new Vector3(vFixed.x, goNavGoal.transform.localPosition.y, vFixed.z);
			} else {
				goNavGoal = csArena.theArena.SetMinimapMarker(vFixed, csArena.MarkerType.NavGoal);
			}
		}
	}
	#region CamLock

	private Vector2 pivotCam = Vector2.zero;

	/// <summary>
	/// Dragging turns the camera only while cam lock is off.
	/// </summary>
	void OnDragCam(Vector2 xy) {
		if (!camLockReact.on) {
			csArena.theArena.unitCam.lookLock = true;
			csArena.theArena.unitCam.lookAngle = xy;
		}
	}
	void OnReleaseCam() {
		fidDragCam = -1;
		csArena.theArena.unitCam.lookLock = false;
		csArena.theArena.unitCam.lookAngle = Vector2.zero;
	}
	/// <summary>
	/// Any camera drag is ended first. Turning the lock on aims the camera through the unit's
	/// current target, otherwise through a picked target other than itself, otherwise through
	/// nothing. Turning it off clears it.
	/// </summary>
	void OnPressCamLock(bool bOn) {
		camLockReact.on = bOn;
		OnReleaseCam();
		if (bOn) {
			if (myUnit.unitTarget) {
				csArena.theArena.unitCam.targetThrough = myUnit.unitTarget.transform;
			}
			else if (unitNewTarget && unitNewTarget != myUnit) {
				csArena.theArena.unitCam.targetThrough = unitNewTarget.transform;
			}
			else {
				csArena.theArena.unitCam.targetThrough = null;
			}
		}
		else {
			csArena.theArena.unitCam.targetThrough = null;
		}
	}

	#endregion

	/// <summary>
	/// Flips auto fire locally and broadcasts the new state.
	/// </summary>
	void OnPressAutoFire() {
		autoFireReact.on = !autoFireReact.on;
		csNetEventHelper.ShootEvent(autoFireReact.on ? csNetEventHelper.NetEvent.AutoFireOn : csNetEventHelper.NetEvent.AutoFireOff, myUnit.RID);
	}

	public csUnitBase unitNewTarget { get; set; }

	/// <summary>
	/// The camera is retargeted only if it is already aiming through something. A cleared target is
	/// not broadcast.
	/// </summary>
	public void OnTargetChanged(csUnitBase unit) {
		if (csArena.theArena.unitCam.targetThrough) {
			csArena.theArena.unitCam.targetThrough = unit == null ? null : unit.transform;
		}
		if (unit != null) {
			csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.ClickOnTarget, myUnit.RID, unit.RID);
		}
	}


	/// <summary>
	/// The component lookups run only when a jog pad is assigned. They then also read children of
	/// colCamLock and colAutoFire.
	/// </summary>
	public override void Start() {
		
		base.Start();

		fidJOG = -1;
		if (colJOG) {
			txtSpeed = colJOG.GetComponentInChildren<csMsText>();
			jogReacts = colJOG.GetComponentsInChildren<csSimpleColorLerp>();
			camLockReact = colCamLock.GetComponentInChildren<csSimpleColorLerp>();
			autoFireReact = colAutoFire.GetComponentInChildren<csSimpleColorLerp>();
		}
		
	}

	private csSimpleColorLerp[] jogReacts;
	private csSimpleColorLerp autoFireReact;
	private csSimpleColorLerp camLockReact;

	private csMsText txtSpeed;

	public bool bAutoEngaged = false;
	/// <summary>
	/// Only the first instance loads texSkills, while every instance loads the block-ring prefab.
	/// </summary>
	void Awake() {

		if (texSkills == null) texSkills = Resources.LoadAll("imgSkills");

		pfSkillBlock = Resources.Load("Arena/pfSkillBlock");
	}

	/// <summary>
	/// Syncs under the unit's RID with the unit as sync root. The first three buttons take the
	/// textures of the unit's typeAux skills.
	/// </summary>
	public void InstallUnit(csUnitBase unit) {
		myUnit = unit;
		RID = unit.RID;
		syncType = 4;
		syncRoot = unit as csSyncBase;
		isClient = false;

		// Change Button UI
		if (colButtons != null && colButtons.Length >= 2) {
			for (int i = 0; i < 3; i++) {
				colButtons[i].renderer.material.mainTexture = (Texture2D)texSkills[(int)unit.typeAux[i]];
			}
		}
	}

	/// <summary>
	/// Touch input comes first, then one navigation step with an immediate commit. Last come the
	/// up, right, down and left highlights, set from whichever axes are active.
	/// </summary>
	public void Update() {

		if (myUnit)
			UpdateTouch();

		if (bAutoEngaged) {
			Navigate();
			_CommitSync(false);
		}


		if (myUnit) {
			float hor = horizontal;
			float ver = vertical;

			jogReacts[0].on = ver > 0;
			jogReacts[1].on = hor > 0;
			jogReacts[2].on = ver < 0;
			jogReacts[3].on = hor < 0;
		}
	}

	public override bool IsSyncRequired() {
		return true;
	}

	public bool IsLocal { get { return connection == From.Local; } }
	public bool IsNetwork { get { return connection == From.Network; } }

	/// <summary>
	/// Each axis becomes one signed byte scaled by 127, matching NetControl.SyncFrom, which divides
	/// by 127. For example, 1 becomes 127 and -0.5 becomes -63.
	/// </summary>
	public override void SyncWrite(ref BinaryWriter bw) {
		bw.Write((sbyte)(horizontal * 127f));
		bw.Write((sbyte)(vertical * 127f));
	}
}





// Count Down UI
public class csCountDown : csMobileHelper {
	public DateTime tExact;
	public csMsText txtCountDown;

	public bool AutoDestruct = true;

	/// <summary>
	/// tExact is a UTC deadline. Until it passes, the remaining seconds are shown; after that the
	/// object is destroyed if AutoDestruct is set.
	/// </summary>
	public void Update() {

		if (tExact < DateTime.UtcNow) {
			if (AutoDestruct)
				Destroy(gameObject);
			return;
		}

		txtCountDown.UpdateText(string.Format(csText.get(csText.Type.ARENA_RESPAWN), (tExact - DateTime.UtcNow).TotalMilliseconds / 1000));
	}

	/// <summary>
	/// Any click is forwarded to the arena with button id -999 and this countdown.
	/// </summary>
	public override bool OnClick(int idButton, object param) {
		return csArena.theArena.OnClick(-999, this);
	}
}

#endregion


#region Kill(Assist) Dialog

public class csKADDialog : csDialog {
	protected static string strDialogPrefab = "UI/pfMCDialog_KAD";

	public static csKADDialog Create(MonoBehaviour root) {
		GameObject goDialog = (GameObject)Instantiate(Resources.Load(strDialogPrefab), new Vector3(1000, 0, -2), Quaternion.identity);
		csKADDialog retRoot = goDialog.GetComponent<csKADDialog>();
		retRoot.root = root;
		return retRoot;
	}

	/// <summary>
	/// Adds a line for each unit with unitTag of at least 0. Red lines go down from 2.95 and blue
	/// lines up from -3.75, 0.65 apart.
	/// </summary>
	public override void Start() {
		base.Start();
		const float dist = 0.65f;
		float yRed = 2.95f, yBlue = -3.75f;

		foreach (csUnitBase unit in csArena.theArena.UnitList) {
			if (unit.unitTag >= 0) {
				csMemberKADLine.Create(transform, new Vector3(0, unit.bRedTeam ? yRed : yBlue, 0), unit);

				if (unit.bRedTeam) {
					yRed -= dist;
				} else {
					yBlue += dist;
				}
			}
		}
	}

	/// <summary>
	/// Button -1 hides the dialog rather than destroying it, and every click is reported as
	/// handled.
	/// </summary>
	public override bool OnClick(int idButton, object param) {
		if (idButton == -1) {
			gameObject.SetActive(false);
		}
		return true;
	}
}



public class csMemberKADLine : MonoBehaviour {
	public csUnitBase unit;

	public Transform Photo;
	public Transform tLife;
	public Transform tFocus;
	public csMsText msName;
	public Transform[] iconSkill;

	public static csMemberKADLine Create(Transform parent, Vector3 localPosition, csUnitBase unit) {
		GameObject goMemberLine = (GameObject)Instantiate(Resources.Load("Arena/pfMemberKADLine"));
		goMemberLine.transform.parent = parent;
		goMemberLine.transform.localPosition = localPosition;

		csMemberKADLine retRoot = goMemberLine.GetComponent<csMemberKADLine>();
		retRoot.SetUnit(unit);
		
		return retRoot;
	}

	/// <summary>
	/// The local player's line shows its focus marker. Team 1 names are red and others light blue,
	/// and the photo icon index is unitTag + 3.
	/// </summary>
	private void SetUnit(csUnitBase unit) {
		this.unit = unit;

		if (unit.RID == csGame.my.RID) {
			tFocus.gameObject.SetActive(true);
		}

		UpdateSkills();
		UpdateLife();

		msName.SetColor(unit.info.idTeam == 1 ? Color.red : new Color(0, 0.8f, 1));
		msName.UpdateText(string.Format("Lv. {0:D} {1:S}", (int)unit.info.Level(), unit.info.Name));

		Photo.renderer.material.mainTexture = csPlayerInfo.GetIcon((int)unit.unitTag + 3);
	}

	void UpdateSkills() {
		if (unit != null) {
			for (int i = 0; i < 3; i++) {
				iconSkill[i].renderer.material.mainTexture = (Texture)csControl.texSkills[(int)unit.typeAux[i]];
			}
		}
	}

	/// <summary>
	/// Ratio of current armor times durability plus HP to its maximum. For example, armor 2,
	/// durability 10, HP 30, org_AP 20 and org_HP 60 give 50/100 = 0.5. A unit with no HP shows 0.
	/// </summary>
	void UpdateLife() {
		if (unit != null) {
			float r = 0;
			if (unit.health_point > 0) {
				r = (unit.armor * unit.armor_durability + unit.health_point) / (unit.armor * unit.org_AP + unit.org_HP);
			}
			tLife.renderer.material.SetFloat("_Ratio", r);
		}
	}

	/// <summary>
	/// Destroys the line once its unit is destroyed; otherwise it refreshes every frame.
	/// </summary>
	void LateUpdate() {
		if (unit == null) {
			Destroy(gameObject);
		} else {
			UpdateSkills();
			UpdateLife();
		}
	}
}


#endregion


#region W10 Inventory

public class csMedKit : csMobileHelper {
	public AudioClip sndTrigger;
	public Material matRed;
	public Material matBlue;
	private csUnitBase unitMother;
	private int nSkillLevel = 1;
	private bool bRedTeam;
	private GameObject goMarker;

	/// <summary>
	/// Only the local player's team gets a minimap marker. SetInfo must run before Start, because
	/// unitMother is read here.
	/// </summary>
	public override void Start() {
		base.Start();

		if (bRedTeam == csArena.bMyTeam) {
			goMarker = csArena.theArena.SetMinimapMarker(transform.position, csArena.MarkerType.MedKit);
		}
		// The kit goes on the other team's bullet layer.
		gameObject.layer = unitMother.IsRedTeam ? (int)csUnitBase.Layer.BlueBullet : (int)csUnitBase.Layer.RedBullet;
		transform.Translate(0, 2, 0);
	}

	public void SetInfo(csUnitBase unitMother, int nSkillLevel) {
		this.unitMother = unitMother;
		this.nSkillLevel = nSkillLevel;
		bRedTeam = unitMother.IsRedTeam;
		renderer.material = bRedTeam ? matRed : matBlue;
	}

	public void Update() {
		// Bobs up and down on a sine wave and spins one full turn per second.
		transform.Translate(Vector3.up * Mathf.Sin(Time.time * 2) * Time.deltaTime);
		transform.Rotate(Vector3.up, 360 * Time.deltaTime);
	}

	/// <summary>
	/// The first unit to touch the kit gets the med-kit effect from its dropper at the dropper's
	/// skill level, and then the marker and the kit are destroyed.
	/// </summary>
	void OnTriggerEnter(Collider col) {
		if (col.attachedRigidbody) {
			csUnitBase unit = col.attachedRigidbody.GetComponent<csUnitBase>();
			if (unit == null) return;		// a projectile, not a unit

			if (sndTrigger) {
				csSimpleSpotSound.Create(transform.position, sndTrigger, 10f);
			}

			// SkillEngaging gives the effect duration.
			unit.AddEffect(new csEffect(csUnitBase.Skill.DropMedKit, unitMother.RID, csUnitBase.SkillEngaging[(int)csUnitBase.Skill.DropMedKit], nSkillLevel));

			if (goMarker) {
				Destroy(goMarker);
			}

			Destroy(gameObject);
		}
	}
}

#endregion
