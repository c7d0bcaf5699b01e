/*
 * Unity component base for an arena combat unit: it holds the unit's gun, driving values, two
 * rechargeable skill slots plus a one-use extra slot, and a list of timed effects. Start runs
 * RevisionControl and then Reset, which reloads skill timers from the static tables, scales them
 * and the gun by the player's spec in ApplyUnitSpec, and builds a team-coloured material. Each
 * FixedUpdate ages effects through UpdateEffect, refills skill charges, keeps or finds a target
 * and shoots, then reads localInput or netInput and hands torque and steering to NextFrame.
 * Effects enter through AddEffect, which calls OnStartEffect to apply side effects and merge with
 * an active effect of the same type; OnEndEffect undoes them. Damage from OnHit, OnDamage and
 * SyncRead goes to ProduceDamageEffect, which adds smoke each time health falls past a quarter
 * boundary.
 */
using UnityEngine;
using System.Collections;

public class csUnitBase : csDestructable {
	/// <summary>
	/// Negative values are non-player units. The numeric value is also used as the unit ID for
	/// csGarage and is added to the skin item ID when a skin material is loaded.
	/// </summary>
	public enum Type {Minion=-3, Turret=-2, Home=-1, MZ=0, NK=1, TK=2, DD=3, HL=4};
	/// <summary>
	/// Each value indexes the static SkillCoolTime, SkillAccCount and SkillEngaging tables, so the
	/// member order must match those arrays: 26 entries, from None at 0 to Phoenix at 25.
	/// </summary>
	public enum Skill {None=0, Rush, RapidFire, LockDownShot, Mine, ConfuseShot, AreaSlow, Cloaking, Nuke, CoolReset, LeaveMeAlone,
		AreaAttackBoost, Scorch, RepairSelf, ArmorBoost, Reflect, AreaArmorBoost, Threat, AreaShield, MeltDown, RemoveBuff,AreaDotRepair, DropMedKit, Spawn, Score, Phoenix};
	/// <summary>
	/// Values are Unity physics layer indices. They are assigned to gameObject.layer and shifted
	/// into bit masks for overlap and line casts.
	/// </summary>
	public enum Layer {RedTeam=11, BlueTeam=12, RedBullet=13, BlueBullet=14, Ground=15, RedBuilding=16, BlueBuilding=17};

	public csUnitBase.Type unitTag;
	[HideInInspector] public player info;
	public bool bRedTeam;
	[HideInInspector] public int nOrder;
	public GameObject clothFlag;
	public float HorsePower = 100.0f;
	public float BaseTorque = 10.0f;
	public float BoosterMutiplier = 10.0f;
	public float GunPower = 10.0f;
	public float GunPiercing = 1.0f;
	public float GunCoolTime = 1.0f;
	public float Gun_Range = 0;
	public float Sight_Range = 100.0f;
	public Transform tMainGun;
	protected float dzMuzzle = 0.5f;
	public Transform[] tGunMuzzle;
	protected float MaxXAngleMuzzle = 15;
	public GameObject pfBullet;
	public GameObject pfMuzzleEffect;
	protected float MaxPrjSpeed = 40;
	public GameObject goBooster;
	public AudioClip sndShoot;
	/// <summary>
	/// Slots 0 and 1 are rechargeable skills. Slot 2 is the one-use extra, fired by UseXtra and
	/// then set to None. The per-slot timing arrays below have only two entries.
	/// </summary>
	public csUnitBase.Skill[] typeAux = new csUnitBase.Skill[3];
	/// <summary>
	/// Seconds per charge for slots 0 and 1: the table value divided by the spec's cooldown total.
	/// </summary>
	protected float[] tmAuxCool = new float[2];
	/// <summary>
	/// Effect duration per slot: the table value multiplied by fAuxModifier.
	/// </summary>
	protected float[] tmAuxEngage = new float[2];
	/// <summary>
	/// Skill power from the spec. A value of 1 means base power, and DoAction turns it into a skill
	/// level.
	/// </summary>
	protected float[] fAuxModifier = new float[2] {1f,1f};
	/// <summary>
	/// Realtime at which the current recharge began. -1000 puts it far enough in the past that
	/// GetCoolTime returns zero.
	/// </summary>
	protected float[] tmAuxUsed = new float[2];
	/// <summary>
	/// Maximum charges per slot.
	/// </summary>
	protected int[] nAccAux = new int[2];
	/// <summary>
	/// Charges left. Index 2 is 1 while the extra skill is still available and 0 after it is used.
	/// </summary>
	public int[] nLeftAux = new int[3];
	public bool bAutoFire = true;
	/// <summary>
	/// Shot counter; nShoot modulo the muzzle count picks the muzzles in rotation.
	/// </summary>
	protected int nShoot = 0;
	/// <summary>
	/// RID last announced with a ChangeAimTarget event, so the event is sent only when the aim
	/// target changes; 0 means no target.
	/// </summary>
	private int _AimRID = 0;
	public NetControl netInput;
	/// <summary>
	/// Effects queued for the next projectile. Shoot moves all of them onto that projectile and
	/// empties this list.
	/// </summary>
	protected ArrayList effectOnBullet = new ArrayList();

	/// <summary>
	/// Rigidbody state saved when LockDownShot starts and restored when it ends.
	/// </summary>
	protected csDynamic oldDynamics = new csDynamic();
	public UnitSpec spec {get; private set;}
	public ArrayList effects = new ArrayList();
	public AudioSource engineSound;
	public Material matDefault;
	protected Material matUsed;
	protected Material matCloaking;
	public Vector3 dCenter {get; protected set;}
	public csUnitBase unitTarget {get; protected set;}

	protected GameObject[] goMuzzleEffect;
	protected bool isDetected = false;
	protected bool isCloaking = false;
	protected bool isMelting = false;
	protected bool isConfused = false;
	protected float tmShoot = 0;
	/// <summary>
	/// Game time before which another minimap attention ping for this unit is suppressed.
	/// </summary>
	protected float tmAttetion = 0;

	[HideInInspector] public csMinimapMarker marker = null;
	[HideInInspector] public csPlayerInfo infoDisplay=null;
	public int nKill = 0;
	public int nAssist = 0;
	public int nDeath = 0;
	public int nMinionKill = 0;

	protected SmoothFollowAlign camFollow;
	public csControl localInput {get; set;}
	public float fRadius {get; protected set;}
	
	[HideInInspector] public float ltq = 0;				// last move tq
	[HideInInspector] public float bf = 0;				// last movement start time
	[HideInInspector] public float acc = 0;				// acceleration

	/// <summary>
	/// Seconds this unit has spent upside down, used by the roll-over recovery in FixedUpdate.
	/// </summary>
	private float tRollOver = 0;

	private Texture texFlag;
	
	/// <summary>
	/// Cooldown seconds per charge, indexed by (int)Skill. The table is static, so every unit
	/// shares it, and RevisionControl overwrites some entries.
	/// </summary>
	public static float [] SkillCoolTime = new float[] {0,
		30f, 45f, 180f, 90f, 60f, 90f, 120f, 180f, 120f, 15f, 60f,
		12f, 90f, 90f, 180f, 60f, 20f, 180f, 30f, 60f,
		60f, 60f, 30f, 3f, 0f
		};

	/// <summary>
	/// Maximum charges per skill. For example, Mine has 3 and Scorch has 12.
	/// </summary>
	public static int [] SkillAccCount = new int[] {0,
		1, 1, 1, 3, 1, 1, 1, 1, 1, 1, 1,
		12, 1, 1, 1, 1, 1, 1, 1, 1,
		1, 3, 1, 1, 1
		};

	/// <summary>
	/// Base effect duration in seconds per skill, before spec scaling.
	/// </summary>
	public static int [] SkillEngaging = new int[] {0,
		5, 15, 10, 0, 15, 30, 20, 0, 0, 0, 15, 
		0, 15, 30, 15, 15, 5, 20, 10, 10,
		20, 20, 0, 0, 15
		};

	public static Color ColorBlueTeam = new Color(0,0.234375f,0.66015625f);
	/// <summary>
	/// These static assets are loaded once, by the first unit whose Start finds texDamaged null.
	/// </summary>
	private static UnityEngine.Object[] texDamaged;
	private static UnityEngine.Object pfSmoke;
	public static AudioClip sndOperation;
	public static AudioClip sndIllegal;
	public static AudioClip sndLeaveMeAlone;

	public override string ToString () {
		return (info != null) ? info.Name : "Unit";
	}

	public string SpecName () {
		return (spec != null) ? unitTag + spec.NameTag() : unitTag.ToString();
	}

	/// <summary>
	/// Overwrites shared static table entries according to csGame.nRevision, which changes the
	/// values for every unit. Revision 0 and positive revisions each get their own set; a negative
	/// revision leaves the tables as they were initialised.
	/// </summary>
	public virtual void RevisionControl() {
		// skill imbalance PATCH
		if (csGame.nRevision == 0) {
			SkillEngaging[(int)Skill.AreaAttackBoost] = 15;
			SkillEngaging[(int)Skill.AreaDotRepair] = 20;
			SkillEngaging[(int)Skill.DropMedKit] = 20;
			SkillCoolTime[(int)Skill.AreaArmorBoost] = 60;
			SkillCoolTime[(int)Skill.ArmorBoost] = 90f;
			SkillEngaging[(int)Skill.ArmorBoost] = 30;
		}

		if (csGame.nRevision > 0) {
			SkillEngaging[(int)Skill.AreaAttackBoost] = 8;
			SkillEngaging[(int)Skill.AreaDotRepair] = 15;
			SkillEngaging[(int)Skill.DropMedKit] = 10;
			SkillCoolTime[(int)Skill.AreaArmorBoost] = 90;
			SkillCoolTime[(int)Skill.ArmorBoost] = 60;
			SkillEngaging[(int)Skill.ArmorBoost] = 10;
		}
	}

	public override void Start() {
		// DD units load their flag from a "v" variant path; the file name is nOrder. This must
		// happen before Reset, because SetTeam puts texFlag on the cloth flag.
		texFlag = (Texture)Resources.Load(((unitTag == Type.DD)? "imgFlag/v" : "imgFlag/") + nOrder.ToString());
		RevisionControl();
		base.Start();
		nKill = nAssist = nDeath = nMinionKill = 0;
		constSyncDuration = 0.25f;
		// Runs after RevisionControl so that Reset reads the revised table values.
		Reset();
		// Loaded once for all units, because the fields are static.
		if (texDamaged==null) {
			texDamaged = Resources.LoadAll("imgDamaged");
			pfSmoke = Resources.Load("imgEffect/pfDamaged Fire Smoke");
			sndOperation = (AudioClip)Resources.Load("Sound/Operation"); 
			sndIllegal = (AudioClip)Resources.Load("Sound/Illegal"); 
			sndLeaveMeAlone = (AudioClip)Resources.Load("Sound/LeaveMeAlone"); 
		}

		if (rigidbody) { 
			// A centre of mass two units below the origin makes the body harder to roll over.
			rigidbody.centerOfMass = new Vector3(0, -2, 0);
			rigidbody.Sleep();
		}
		// Local offset used by posCenter, navCenter and GetRadarOrigin.
		dCenter = new Vector3(0, 2, 0);
		
		if (engineSound && csMobileHelper.bEffect) engineSound.Play();
		// Half-diagonal of the unit's bounds, used to scale attached effect prefabs.
		fRadius = csGraphics.GetBounds(transform).extents.magnitude;
		// Marks every slot's recharge as long past, so no cooldown shows at spawn.
		for (int i=0; i<tmAuxUsed.Length; ++i) tmAuxUsed[i] = -1000.0f;
		if (infoDisplay!=null) {
			infoDisplay.SetName(info.Name);
			UpdateGauge();
		}
	}
	
	public void SetControl (csControl control) {
		localInput = control;
	}

	/// <summary>
	/// Stores the camera so that ResetCam can apply these follow settings again later.
	/// </summary>
	public virtual void AdjustCam(SmoothFollowAlign cam) {
		camFollow = cam;
		cam.target = transform;
		cam.targetThrough = null;
		cam.distance = 13;
		cam.height = 9;
		cam.Targetheight = 6;
	}

	public void ResetCam() {
		if (camFollow != null) AdjustCam(camFollow);
	}

	/// <summary>
	/// Reloads slot timers and charges from the static tables before ApplyUnitSpec scales them.
	/// Because of this order the skill scaling starts from table values on every Reset and never
	/// compounds.
	/// </summary>
	public override void Reset() {
		base.Reset();
		isDetected = isCloaking = isMelting = false;
		unitTarget = null;
		tmShoot = 0;
		if (goBooster) goBooster.SetActive(false);
		for (int i=0; i<2; ++i) {
			tmAuxCool[i] = SkillCoolTime[(int)typeAux[i]];
			tmAuxEngage[i] = SkillEngaging[(int)typeAux[i]];
			nLeftAux[i] = nAccAux[i] = SkillAccCount[(int)typeAux[i]];
		}
		// The extra slot always gets exactly one charge, and its input button is enabled.
		if (typeAux.Length > 2 && typeAux[2] != Skill.None) {
			if (localInput) localInput.XtraEnable(true);
			nLeftAux[2] = 1;
		}
		ApplyUnitSpec();
		// Makes a per-unit copy so the team colour does not change the shared material. matDefault
		// has already been replaced by the skin material in ApplyUnitSpec.
		matUsed = new Material(matDefault);
		matUsed.color = bRedTeam ? Color.red : ColorBlueTeam;
		SetMaterial(matUsed, transform);
		SetTeam(bRedTeam);
	}

	/// <summary>
	/// Without player info the base values stay as they are. The gun, armour, HP and engine
	/// multipliers are applied only while spec is still null, so later Resets do not multiply them
	/// again.
	/// </summary>
	public virtual void ApplyUnitSpec () {
		if (info == null) return;
		if (spec == null) {
			spec = new UnitSpec();
			spec.Parse(unitTag, info.SPEC, UnitSpec.Spec.AP, UnitSpec.Spec.SkinType);
			// Computed from the constant 40, not from the current value.
			MaxPrjSpeed = 40f * spec.GetTotal(UnitSpec.Spec.GunPowerHeight);
			org_AP *= spec.GetTotal(UnitSpec.Spec.AP);
			org_HP *= spec.GetTotal(UnitSpec.Spec.HP);
			GunPiercing *= spec.GetTotal(UnitSpec.Spec.GunPowerHeight);
			GunPower *= spec.GetTotal(UnitSpec.Spec.GunPowerWidth);
			// Divides the cooldown by the spec total, so a total of 1.25 turns 1.0 s into 0.8 s.
			GunCoolTime /= spec.GetTotal(UnitSpec.Spec.GunCoolTime);
			// Doubles the engine bonus above 1: a total of 1.1 gives a factor of 1.2, so 100
			// horsepower becomes 120.
			HorsePower *= (spec.GetTotal(UnitSpec.Spec.EnginePower) - 1) * 2 + 1;
		}
		int unitID = (int)unitTag;
		// Runs on every call. GetSkillIndex gives the offset of this slot's skill from the Skll_1
		// cooldown and power entries.
		for (int i=0; i<2; ++i) {
			int nSkillIndex = csGarage.GetSkillIndex(unitID, typeAux[i]);
			tmAuxCool[i] /= spec.GetTotal(UnitSpec.Spec.Skll_1_Cool + nSkillIndex);
			fAuxModifier[i] = spec.GetTotal(UnitSpec.Spec.Skll_1_Power + nSkillIndex);
			tmAuxEngage[i] *= fAuxModifier[i];
			if (nAccAux[i] > 1) {
				// Only multi-charge skills gain extra charges. For example, power 1.2 turns Mine's
				// 3 charges into 3 + round(2) = 5.
				nAccAux[i] += Mathf.RoundToInt((fAuxModifier[i] - 1) * 10);
				nLeftAux[i] = nAccAux[i];
			}
		}
		// The skin resource name is the skin item ID plus the unit type value. If loading fails,
		// an error is logged and the SkinTexture group ID is used instead.
		matDefault = (Material)Resources.Load("imgSkins/" + (spec.GetSkinItemID() + (int)unitTag));
		if (matDefault==null) {
			Debug.LogError("Skin load Failed:" + (spec.GetSkinItemID() + (int)unitTag));
			matDefault = (Material)Resources.Load("imgSkins/" + ((int)csItemHelper.Group.SkinTexture + (int)unitTag));
		}
	}

	/// <summary>
	/// Recursively assigns the material. NonBody and Flag objects are never recoloured; they are
	/// only shown, or hidden when bHideNonBody is set. Reusable subtrees are skipped entirely.
	/// </summary>
	public void SetMaterial (Material new_mat, Transform t, bool bHideNonBody = false) {
		if (t.CompareTag("NonBody") || t.CompareTag("Flag")) {
			t.gameObject.SetActive(!bHideNonBody);
			return;
		}
		if (t.CompareTag("Reusable")) return;
		if (t.renderer) {
			// A node whose renderer already holds new_mat ends the recursion, so its children are
			// not visited.
			if (t.renderer.material == new_mat) return;
			t.renderer.material = new_mat;
		}		
		for (int i=0; i<t.childCount; ++i) SetMaterial(new_mat, t.GetChild(i), bHideNonBody);
	}
	
	public void SetTeam (bool bRed) {
		// Turrets go on the building layers; every other type goes on the team layers.
		if (unitTag == Type.Turret)
			gameObject.layer = (bRed) ? (int)csUnitBase.Layer.RedBuilding : (int)csUnitBase.Layer.BlueBuilding;
		else gameObject.layer = (bRed) ? (int)csUnitBase.Layer.RedTeam : (int)csUnitBase.Layer.BlueTeam;
		if (clothFlag) {
			// The flag is coloured and textured only for nOrder above zero; otherwise it is
			// hidden.
			if (nOrder > 0) { 
				clothFlag.renderer.material.color = bRed ? new Color(1,0.125f,0.125f) : new Color(0.125f,0.625f,1);
				clothFlag.renderer.material.mainTexture = texFlag;
			}
			else clothFlag.SetActive(false);
		}
		SetTeam(transform);
	}
		
	/// <summary>
	/// Copies the root layer to every descendant except Flag subtrees.
	/// </summary>
	protected void SetTeam (Transform t) {
		if (t.CompareTag("Flag")) return;
		t.gameObject.layer = gameObject.layer;
		for (int i=0; i<t.childCount; ++i) SetTeam(t.GetChild(i));
	}
	
	public virtual Vector3 posCenter {get { return transform.TransformPoint(dCenter); }}
	/// <summary>
	/// Adds only the horizontal part of dCenter to the world position, ignoring rotation, and keeps
	/// the transform's own height.
	/// </summary>
	public virtual Vector3 navCenter {get { return new Vector3(transform.position.x+dCenter.x, transform.position.y, transform.position.z+dCenter.z); }}
	public virtual Vector3 posControlYAxis {get { return transform.TransformPoint(dCenter); }}
	public virtual bool IsAlive {get { return health_point>0; }}

	public Vector3 GetRadarOrigin {
		get {
			if (tMainGun) return tMainGun.position;
			return transform.position + dCenter;
		}
	}

	public bool IsDetected {
		// MeltDown makes the unit visible even while it is cloaked. Otherwise cloaking hides it
		// whatever isDetected holds. The setter writes only isDetected.
		get {return isMelting || (!isCloaking && isDetected);}
		set {isDetected = value;}
	}

	public bool IsCloaking {get {return isCloaking;}}
	public bool IsImumme { get {return IsSuffering(Skill.Phoenix);} }
	/// <summary>
	/// ConfuseShot flips the team used for targeting, bullet layers, shields and area skills, while
	/// bRedTeam, the colour and the body layer stay the same.
	/// </summary>
	public bool IsRedTeam {get {return isConfused ? !bRedTeam : bRedTeam;}}


	/// <summary>
	/// Compares the health ratio before and after applying network state, so damage received from
	/// the network spawns the same smoke and gauge update as local damage.
	/// </summary>
	public override void SyncRead(ref csNetwork.typeSerialized sync) {
		float rOldHP = health_point / org_HP;
		base.SyncRead(ref sync);
		float rHP = health_point / org_HP;
		if (rOldHP > rHP) ProduceDamageEffect(rOldHP, rHP);
	}

	public override void OnHit(csProjectile prj) {
		bool bReflect = false;
		// In revision 0 any projectile is reflected; in later revisions only one not already
		// reflected, so it cannot bounce forever between two reflecting units.
		if (csGame.nRevision == 0) bReflect = IsSuffering(Skill.Reflect);
		else bReflect = !prj.bReflected && IsSuffering(Skill.Reflect);
		
		if (bReflect) {
			if (prj.addtionalEffects != null) {
				// Reflected effects are re-attributed to this unit as their source.
				foreach (csEffect effect in prj.addtionalEffects) effect.ridFrom = RID;
			}
			prj.reflected (this);
			return;
		}

		// From revision 2 on, Phoenix ignores hits entirely.
		if (csGame.nRevision > 1 && IsSuffering(Skill.Phoenix)) return;
		prj.bReflected = false;
		base.OnHit(prj);
		if (prj.addtionalEffects != null) {
			// From revision 3 on, sync receivers skip the bullet's effects, sync senders send them
			// through a network event, and other units apply them directly.
			if (csGame.nRevision >= 3) {
				if (!isSyncReceiver) foreach (csEffect effect in prj.addtionalEffects) {
					if (isSyncSender) csNetEventHelper.SyncEffect(RID, effect);
					else AddEffect(effect);
				}
			} else foreach (csEffect effect in prj.addtionalEffects) AddEffect(effect);
			// Emptied so the projectile object does not carry the effects again.
			prj.addtionalEffects.Clear();
		}
	}

	public override bool OnDamage (int ridFrom, float w, float h) {
		if (IsSuffering (Skill.Phoenix)) return false;
		csEffect working;
		// Each armour boost scales damage width by 0.5 divided by its level: level 1 halves it,
		// level 2 quarters it, and both boosts stack.
		if (IsSuffering (Skill.AreaArmorBoost, out working)) w *= 0.5f / working.nSkillLevel;
		if (IsSuffering (Skill.ArmorBoost, out working)) w *= 0.5f / working.nSkillLevel;
		// Pings the minimap only for allied units other than the local player's, at most once
		// every 10 seconds.
		if (bRedTeam == csArena.bMyTeam && RID != csGame.my.RID && tmAttetion < Time.time) {
			csArena.theArena.SetMinimapAttetion(transform.position);
			tmAttetion = Time.time + 10.0f;
		}
		float rOldHP = health_point / org_HP;
		if (base.OnDamage(ridFrom, w, h)) {
			// Vibration runs only for the locally controlled unit and lasts w*h*5 ms, capped at
			// 1000.
			if (localInput && csMobileHelper.bVibration) csGameHelper.doVibration(Mathf.Min(1000,(int)(w*h*5)));
			ProduceDamageEffect (rOldHP, health_point / org_HP);
			return true;
		}
		return false;
	}

	public void ProduceDamageEffect (float rOldHP, float rHP) {
		float rAP = armor_durability / org_AP;
		// If health is gone and a subclass plays a destroyed effect, no smoke is added.
		if (rHP <= 0 && ProduceDestroyedEffect()) return;
		// Smoke appears when health crosses a quarter boundary. From 0.80 to 0.70 the quarter
		// index goes from 3 to 2, so smoke spawns; from 0.70 to 0.55 it stays 2, so none does.
		if (rHP < rOldHP && rHP < 1.0f && (int)(rOldHP*4) != (int)(rHP*4)) {
			GameObject goSmoke = (GameObject)Instantiate(pfSmoke);
			goSmoke.transform.parent = transform ;
			// posContacted comes from the base class and is used as the local smoke position.
			goSmoke.transform.localPosition = posContacted;
			goSmoke.transform.rotation = Quaternion.identity;
		}
		if (infoDisplay) infoDisplay.UpdateInfo(rAP, rHP);
	}

	public void ReduceDamagedEffect() {
		float rHP = health_point / org_HP;
		// (int) applies to rHP before the multiply. Below full health the limit is 3, so up to
		// three smoke objects stay; at full health it is -2, so all are destroyed.
		RemoveSmoke(3 - (int)rHP * 5);
		UpdateGauge();
	}

	public virtual bool ProduceDestroyedEffect () { return false; }

	 public void UpdateGauge() {
		if (infoDisplay) infoDisplay.UpdateInfo(armor_durability / org_AP, health_point / org_HP);
	 }

	/// <summary>
	/// Keeps the first nLimit children whose names start with the smoke prefab name and destroys
	/// the rest. Unity delays Destroy to the end of the frame, so childCount does not change during
	/// the loop.
	/// </summary>
	public void RemoveSmoke(int nLimit = 0) {
		for (int i=0; i<transform.childCount; ++i) {
			Transform t = transform.GetChild(i);
			if (t.name.StartsWith(pfSmoke.name)) { if (--nLimit < 0) Destroy(t.gameObject); }
		}
	}
	
	/// <summary>
	/// At rpm 0 returns twice BaseTorque as starting torque. Otherwise returns
	/// min(HorsePower/|rpm|, BaseTorque) scaled by (500/rpm)² clamped to [0.1, 3]. At rpm 250 that
	/// is 0.4 × 3 = 1.2; AreaSlow cuts the result to 10%.
	/// </summary>
	public float GetActualTorque(float rpm) {
		float fMutiplier = 1;
		if (IsSuffering(Skill.AreaSlow)) fMutiplier = 0.1f;
		if (rpm == 0) return 2 * BaseTorque * fMutiplier;
		if (rpm < 0) rpm = -rpm;
		float rSqr = rpm /500.0f;
		rSqr *= rSqr;
		fMutiplier *= Mathf.Clamp(1 / rSqr, 0.1f, 3);
		return (Mathf.Min(HorsePower / rpm, BaseTorque)) * fMutiplier;
	}

	/// <summary>
	/// A dead unit gets infinite resistance. Otherwise resistance is (rpm·0.0015)² × mass, so rpm
	/// 1000 at mass 100 gives 225; AreaSlow multiplies it by twice its level.
	/// </summary>
	public float GetWheelResist (float rpm) {
		if (!IsAlive) return float.MaxValue;
		csEffect working;
		float r = rpm * 0.0015f;
		float rResist = r * r * transform.rigidbody.mass;
		if (IsSuffering(Skill.AreaSlow, out working)) rResist = rResist * 2 * working.nSkillLevel;
		return rResist;
	}
	
	/// <summary>
	/// bf at MaxValue marks that no movement has started. Throttle state is cleared so the unit
	/// does not keep cruising.
	/// </summary>
	public virtual void Stop() { bf = float.MaxValue; ltq = 0; acc = 0; ClearTrail(); }
	
	/// <summary>
	/// Remaining seconds of the current charge's cooldown, or zero once it has elapsed.
	/// </summary>
	public float GetCoolTime(int nAux) { 
		return Mathf.Max(0, tmAuxUsed[nAux] + tmAuxCool[nAux] - Time.realtimeSinceStartup); 
	}
	
	/// <summary>
	/// CoolReset runs at level 1. Any other extra skill is applied to this unit at level 2 for 1.2
	/// times its base duration.
	/// </summary>
	public void UseXtra() {
		if (typeAux[2] == Skill.None) return;
		switch (typeAux[2]) {
#region
		case Skill.CoolReset: 
			CoolReset(2, 1);
			break;
#endregion
		default: 
			AddEffect(new csEffect(typeAux[2], RID, SkillEngaging[(int)typeAux[2]] * 1.2f, 2));
			break;
		} 
		if (RID==csGame.my.RID) {
			// For the local player, bits 16–23 of the avatar value are cleared before the use is
			// reported.
			csGame.my.Avatar = (csGame.my.Avatar & ~0x00FF0000);
			csNetEventHelper.ReportXtraUsed();
		}
		// The slot empties for good and its button is disabled.
		typeAux[2] = Skill.None;
		nLeftAux[2] = 0;
		if (localInput) localInput.XtraEnable(false);
		PlayOneShot(sndOperation);
	}
	
	public virtual bool DoAction(int nAux, Vector3 position) {
		// Returns true even when nothing was used. Only unhandled skills return false.
		if (!IsAlive || nLeftAux[nAux] <= 0) return true;
		float rPower= fAuxModifier[nAux];
		float tDur = tmAuxEngage[nAux];
		// Converts power to a level; for example, power 1.5 gives level 6.
		int nSkillLevel = (int)((rPower - 1) * 10 + 1);
		switch (typeAux[nAux]) {
#region
		case Skill.Rush: 
			AddEffect(new csEffect(Skill.Rush, RID, tDur, nSkillLevel ));
			if (localInput)	localInput.SetSkillActivateTime(nAux, tDur);
			SkillUsed(nAux);
			return true;
#endregion
#region
		case Skill.RapidFire: 
			AddEffect(new csEffect(Skill.RapidFire, RID, tDur, nSkillLevel ));
			if (localInput) localInput.SetSkillActivateTime(nAux, tDur);
			SkillUsed(nAux);
			return true;
#endregion
#region
		case Skill.CoolReset:
			// Spends a charge only if some cooldown was running; otherwise plays the illegal
			// sound.
			if (CoolReset(nAux, nSkillLevel)) {
				SkillUsed(nAux);
			} else PlayOneShot(sndIllegal);
			return true;
#endregion
#region
		case Skill.AreaAttackBoost: 
			// Applies the buff within a 30-unit radius of the target position to the team
			// IsRedTeam reports, which is flipped under confusion.
			csArena.theArena.DoAreaEffect(position, new csEffect(Skill.AreaAttackBoost, RID, tDur, nSkillLevel ), IsRedTeam, 30f, false);
			if (localInput) localInput.SetSkillActivateTime(nAux, tDur);
			SkillUsed(nAux);
			return true;
#endregion
#region
		case Skill.LeaveMeAlone: 
			// Push power grows with level: 5400 at level 1 and 10800 at level 6.
			LeaveMeAlone(position, 5400*(0.8f + 0.2f*nSkillLevel), 30f);
			SkillUsed(nAux,sndLeaveMeAlone);
			return true;
#endregion
		}
		// Reached only for skills with no case here.
		return false;
	}

	public void SkillUsed(int nAux, AudioClip clip = null) {
		PlayOneShot(clip == null ? sndOperation : clip);
		// The cooldown clock starts only when the slot was full. If it is already recharging, the
		// running timer continues, and FixedUpdate refills one charge per cooldown period.
		if (nLeftAux[nAux] == nAccAux[nAux]) tmAuxUsed[nAux] = Time.realtimeSinceStartup;
		if (--nLeftAux[nAux] < 0) nLeftAux[nAux] = 0;
	}

	/// <summary>
	/// Mines within the radius self-destruct after 0.02 s per unit of distance, so a mine 30 units
	/// away goes off after 0.6 s. The push on units follows 0.5 s later.
	/// </summary>
	private void LeaveMeAlone(Vector3 position, float power, float radius) {
		Instantiate(csArena.ResourceLoad("imgEffect/","pfLeaveMeAlone"), new Vector3(position.x, position.y + 1, position.z), Quaternion.identity);
		float rSqrRadius = radius * radius;
		foreach (csMine mine in csMine.mines) {
			float rDist = (mine.transform.position - position).sqrMagnitude;
			if (rDist <= rSqrRadius) mine.SelfDestruct(Mathf.Sqrt(rDist) * 0.02f);
		}
		StartCoroutine(DelayedLeaveMeAlone(0.5f, power, position, radius));
	}
	
	private IEnumerator DelayedLeaveMeAlone(float tDelay, float power, Vector3 position, float radius) {
		yield return new WaitForSeconds(tDelay);
		// Hits units on both team layers, allies included, but never this unit's own rigidbody and
		// never units under Phoenix.
		Collider[] colliders = Physics.OverlapSphere(position, radius, 1 << (int)csUnitBase.Layer.RedTeam | 1 << (int)csUnitBase.Layer.BlueTeam);
		foreach (Collider hit in colliders) {
			if (hit && hit.attachedRigidbody && hit.attachedRigidbody != rigidbody) {
				if (hit.attachedRigidbody.gameObject.GetComponent<csUnitBase>().IsImumme) continue;
				// The explosion centre lies a third of the way from each unit toward the cast
				// point, with an upward modifier of 3, applied as an impulse.
				hit.attachedRigidbody.AddExplosionForce(power, (hit.transform.position * 2 + position) / 3, radius, 3, ForceMode.Impulse);
			} 
		}
	}

	private bool CoolReset(int nAux, int nSkillLevel) {
		// Works only if either slot is cooling down. Slots holding CoolReset itself are left
		// untouched.
		if (GetCoolTime(0) > 0 || GetCoolTime(1) > 0) {
			for (int i=0; i<2; ++i) if (typeAux[i] != Skill.CoolReset) {
					tmAuxUsed[i] = -1000.0f;
					// Restores nAcc*(level-1)/2 + 1 charges in integer maths, capped at the
					// maximum. With 3 max charges, level 3 and 0 left, that is 0 + 3 + 1 = 4,
					// capped to 3.
					nLeftAux[i] = Mathf.Min(nLeftAux[i] + nAccAux[i] * (nSkillLevel - 1) / 2 + 1, nAccAux[i]);
				}
			return true;
		}
		return false;
	}

	/// <summary>
	/// OnStartEffect always runs its side effects. If it returns an active effect of the same type,
	/// the new duration is added to it and any new FX replaces the old one; otherwise a copy is
	/// stored.
	/// </summary>
	public void AddEffect(csEffect effect) {
		csEffect working = OnStartEffect(effect);
		if (working != null) {
			working.tDuration += effect.tDuration;
			if (effect.goFX) {
				if (working.goFX) Destroy(working.goFX);
				working.goFX = effect.goFX;
			}
			return;
		}
		csEffect newEffect = new csEffect(effect);
		// Measured in wall-clock UTC, so OnRepeatedEffect counts effect time independently of the
		// game time scale.
		newEffect.tStart = System.DateTime.UtcNow;
		effects.Add(newEffect);
	}


	/// <summary>
	/// Returns true for the first unexpired entry of the type. Expired entries stay in the list
	/// until UpdateEffect removes them.
	/// </summary>
	public bool IsSuffering(csUnitBase.Skill type) {
		for (int i=0; i<effects.Count; ++i) {
			csEffect effect = effects[i] as csEffect;
			if (!effect.isExpired && effect.type == type) return true;
		}
		return false;
	}

	public bool IsSuffering(csUnitBase.Skill type, out csEffect working) {
		for (int i=0; i<effects.Count; ++i) {
			csEffect effect = effects[i] as csEffect;
			if (!effect.isExpired && effect.type == type) {
				working = effect;
				return true;
			}
		}
		working = null;
		return false;
	}

	/// <summary>
	/// Returns the active effect of the same type to merge into, or null. Threat, the repairs and
	/// MeltDown force null, so each application becomes its own entry.
	/// </summary>
	public csEffect OnStartEffect(csEffect e) {
		csEffect workings;
		bool bSufferring = IsSuffering(e.type, out workings);
		switch (e.type) {
#region
		case Skill.Rush:
			goBooster.SetActive(true);
			if (csMobileHelper.bEffect) goBooster.audio.Play();
			break;
#endregion
#region
		// Velocities are cleared while the body is non-kinematic and then it is made kinematic,
		// freezing the unit until OnEndEffect restores the saved dynamics.
		case Skill.LockDownShot:
			Stop();
			if (rigidbody) {
				oldDynamics.Store(rigidbody);
				rigidbody.isKinematic = false;
				rigidbody.velocity = Vector3.zero;
				rigidbody.angularVelocity = Vector3.zero;
				rigidbody.isKinematic = true;
			}
			e.goFX = CreateEffectFX("pfLockDown");
			break;
#endregion
#region
		case Skill.AreaSlow:
			// From revision 3 on, the FX is created only on the first application. A repeat
			// application shrinks its own duration to 1 s before merging, and every application
			// also adds a 1-second MeltDown from the same source.
			if (csGame.nRevision >= 3) {
				if (!bSufferring) e.goFX = CreateCenterFX("pfSlow");
				else e.tDuration = 1f;
				AddEffect(new csEffect(Skill.MeltDown, e.ridFrom, 1f, e.nSkillLevel));
			}
			break;
#endregion
#region
		case Skill.Threat:
			e.goFX = CreateEffectFX("pfBadBuff", 1, false);
			// Each Threat source keeps its own entry. CheckTarget then allows only the source of
			// the first active one.
			workings = null;
			break;
#endregion
#region
		case Skill.ConfuseShot:
			isConfused = true;
			unitTarget = null;
			e.goFX = CreateEffectFX("pfConfused", 2, false);
			break;
#endregion
#region
		case Skill.RepairSelf:
		case Skill.AreaDotRepair:
		case Skill.DropMedKit:
			// Emission grows with level: 0.5 at level 1 and 1.0 at level 3.
			e.goFX = CreateCenterFX("pfHealBuff", 0.5f + (e.nSkillLevel - 1) * 0.25f);
			workings = null;
			break;
#endregion
#region
		case Skill.AreaAttackBoost:
			e.goFX = CreateEffectFX("pfBuff", 1, false);
			break;
#endregion
#region
		case Skill.ArmorBoost:
		case Skill.AreaArmorBoost:
			e.goFX = CreateEffectFX("pfBuff", 1, false);
			break;
#endregion
#region
		case Skill.Reflect:
			e.goFX = CreateEffectFX("pfBuff", 1, false);
			// Replaces the whole body material with metal; OnEndEffect puts matUsed back.
			SetMaterial((Material)csArena.ResourceLoad("imgEffect/Materials/","MetalReflect"), transform);
			break;
#endregion
#region
		case Skill.Cloaking:
			SetHide(true);
			break;
#endregion
#region
		case Skill.RemoveBuff:
			e.goFX = CreateEffectFX("pfBadBuff", 1, false);
			// Blocks local skill input for the effect's duration.
			if (localInput) localInput.BlockSkills(e.tDuration);
			break;
#endregion
#region
		case Skill.MeltDown:
			e.goFX = CreateCenterFX("fxMeltDown");
			// Makes the unit detectable even while it is cloaked.
			isMelting = true;
			workings = null;
			break;
#endregion
#region
		case Skill.AreaShield:
			// A detached FX with yModifier 0, so it sits at world height 0, and it is placed on
			// this unit's current team layer.
			e.goFX = CreateEffectFX("pfAreaShield", 0, true);
			e.goFX.gameObject.layer = IsRedTeam ? (int)csUnitBase.Layer.RedTeam : (int)csUnitBase.Layer.BlueTeam;
			break;
#endregion
#region
		case Skill.Phoenix:
			// The rebirth FX appears only for durations over 5 seconds.
			if (e.tDuration > 5) e.goFX = CreateFloorFX("pfReborn", 1, 0.7f);
			break;
#endregion
		}
		return workings;
	}

	public void SetHide(bool bHide) {
		if (bHide) {
			// Allies of the local player see a different cloak material from enemies. Non-body
			// parts are hidden while cloaked.
			matCloaking = (Material)csArena.ResourceLoad("imgEffect/Materials/", (csArena.bMyTeam == bRedTeam) ? "CloakingAlly" : "CloakingEnemy");
			SetMaterial(matCloaking, transform, true);
		}
		else SetMaterial(matUsed, transform);
		isCloaking = bHide;
	}

	protected GameObject CreateEffectFX(string strName, float yModifier = 1, bool bDetach = false) {
		return CreateEffectFX(transform.position, csArena.ResourceLoad("imgEffect/",strName), yModifier, bDetach);
	}

	/// <summary>
	/// Attached FX are scaled by fRadius and parented to the unit; detached ones keep the prefab
	/// scale. The height is multiplied by yModifier, so 1 keeps it and 0 puts the effect at world
	/// height 0.
	/// </summary>
	protected GameObject CreateEffectFX(Vector3 position, UnityEngine.Object pfEffect, float yModifier = 1, bool bDetach = false) {
		GameObject goEffect = (GameObject)Instantiate(pfEffect);
		if (!bDetach) {
			goEffect.transform.localScale = Vector3.one * fRadius;
			goEffect.transform.parent = transform;
		}
		goEffect.transform.position = new Vector3(position.x, position.y * yModifier, position.z);
		return goEffect;
	}

	/// <summary>
	/// Placed at posCenter and then given local height 0, so it sits at the unit's base. It is
	/// scaled by fRadius × fModifier, and emission is multiplied on the root particle system.
	/// </summary>
	protected GameObject CreateFloorFX(string strFX, float emission = 1, float fModifier = 1) {
		GameObject goEffect = (GameObject)Instantiate(csArena.ResourceLoad("imgEffect/",strFX));
		goEffect.transform.parent = transform;
		goEffect.transform.position = posCenter;
		Vector3 localPos = goEffect.transform.localPosition;
		localPos.y = 0;
		goEffect.transform.localPosition = localPos;
		goEffect.transform.localScale *= fRadius * fModifier;
		goEffect.particleSystem.emissionRate *= emission;
		return goEffect;
	}

	protected GameObject CreateCenterFX(string strFX, float emission = 1) {
		GameObject goEffect = (GameObject)Instantiate(csArena.ResourceLoad("imgEffect/", strFX));
		goEffect.transform.parent = transform;
		goEffect.transform.position = posCenter;
		goEffect.particleSystem.emissionRate *= emission;
		return goEffect;
	}

	/// <summary>
	/// UpdateEffect removes the entry before calling this, so the MeltDown and ConfuseShot flags
	/// are rebuilt from the entries that remain.
	/// </summary>
	public void OnEndEffect(csEffect e) {
		switch (e.type) {
#region
		case Skill.Rush:
			if (goBooster) goBooster.SetActive(false);
			break;
#endregion
#region
		case Skill.LockDownShot:
			if (rigidbody) {
				rigidbody.isKinematic = false;
				oldDynamics.Restore(rigidbody);
			}
			break;
#endregion
#region
		case Skill.Cloaking:
			SetHide(false);
			break;
#endregion
#region
		case Skill.Reflect:
		case Skill.Phoenix:
			// Restores the team colour that Phoenix blinking changed and the body material that
			// Reflect replaced.
			matUsed.color = bRedTeam ? Color.red : ColorBlueTeam;
			SetMaterial(matUsed, transform);
			break;
#endregion
#region
		case Skill.MeltDown:
			isMelting = IsSuffering(Skill.MeltDown);
			break;
#endregion
#region
		case Skill.ConfuseShot:
			isConfused = IsSuffering(Skill.ConfuseShot);
			unitTarget = null;
			break;
#endregion
		}
		if (e.goFX) Destroy(e.goFX);
	}
	
	public void UpdateEffect() {
		// Walks backward so RemoveAt does not skip entries.
		if (effects.Count > 0) for (int i=effects.Count-1; i>=0; --i) {
			csEffect effect = (csEffect)effects[i];
			OnRepeatedEffect(effect);
			if (i >= effects.Count) break;	// it destroyed the unit, whose OnDestroyed ended every effect
			if (effect.isExpired) {
				// Removed before OnEndEffect so the recomputed flags do not count this entry.
				effects.RemoveAt(i);
				OnEndEffect (effect);
			}
		}
	}

	public virtual bool OnRepeatedEffect(csEffect e) {
		// Consumes the wall-clock seconds since the last tick, capped by the remaining duration.
		// For example, 10 s left and 0.02 s elapsed leaves 9.98 s, and tStart restarts the next
		// interval.
		float rTime = Mathf.Min(e.tDuration, (float)(System.DateTime.UtcNow - e.tStart).TotalSeconds);
		if (rTime <= 0) return true;
		e.tDuration -= rTime;
		e.tStart = System.DateTime.UtcNow;
		switch (e.type) {
#region
		case Skill.AreaDotRepair: 
		case Skill.DropMedKit:
		case Skill.RepairSelf: 
			if (IsAlive) {
				// Heals 2.5% of maximum HP and AP per level per second, so level 2 over 1 s
				// restores 5% of each.
				health_point = Mathf.Clamp(health_point + (org_HP * 0.025f * e.nSkillLevel * rTime), 0, org_HP);
				armor_durability = Mathf.Clamp(armor_durability + org_AP * 0.025f * e.nSkillLevel * rTime, 0, org_AP);
				ReduceDamagedEffect();
			}
			return true;
#endregion
#region
		case Skill.MeltDown:
			if (IsAlive) {
				// While Phoenix is active, MeltDown does no damage.
				if (IsSuffering(Skill.Phoenix)) { _commitHP = 0; return false; }
				float rOldHP = health_point / org_HP;
				// Deals (3 + level) HP per second, never more than the current HP. Level 1 over
				// 0.02 s deals 0.08.
				float n = Mathf.Min (health_point, (3 + e.nSkillLevel) * rTime);
				OnDamageImflicted (n, e.ridFrom);
				OnHealthReduced (n, e.ridFrom);
				float rHP = health_point / org_HP;
				if (rOldHP > rHP) ProduceDamageEffect(rOldHP, rHP);
			}
			return true;
#endregion
#region
		case Skill.Phoenix:
			Color baseColor = bRedTeam ? Color.red : ColorBlueTeam;
			// Yellow shows while sin(24t) ≥ 1 - remaining/2.5. With 5 s or more left that is
			// always true; at 2.5 s it is true half the time; near 0 it is almost never true.
			Color newColor = (Mathf.Sin(Time.time * 24F) >= 1 - (e.tDuration / 2.5f)) ? Color.yellow : baseColor;
			matUsed.color = Color.Lerp(matUsed.color, newColor, 0.4f);
			break;
#endregion
		}
		return false;
	}

	/// <summary>
	/// Normalises A to (-180, 180] and clamps it to ±dA. With dA 15, 350 becomes -10 and 30 becomes
	/// 15.
	/// </summary>
	private float MinAngle (float dA, float A) {
		A = Mathf.DeltaAngle(0, A);
		if (A > 0) return Mathf.Min(dA, A);
		return Mathf.Max(-dA, A);
	}

	public void ChangeTarget (csUnitBase target) {
		// Only sync receivers accept targets from the network, and only live ones.
		if (isSyncReceiver && target != null && target.IsAlive) unitTarget = target;
	}

	public virtual bool AimGun (csUnitBase target) {
		Vector3 relativePos = target.posCenter - tMainGun.transform.position;
		Quaternion toRotation = Quaternion.LookRotation(relativePos);
		// Eases the gun toward the target, then limits its pitch to ±MaxXAngleMuzzle.
		tMainGun.transform.rotation = Quaternion.Lerp(tMainGun.transform.rotation, toRotation, Time.deltaTime * 6.0f);
		if (isSyncSender && _AimRID != target.RID) {
			csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.ChangeAimTarget, RID, target.RID);
			_AimRID = target.RID;
		}
		tMainGun.transform.eulerAngles = new Vector3(MinAngle(MaxXAngleMuzzle, tMainGun.transform.eulerAngles.x), tMainGun.transform.eulerAngles.y, tMainGun.transform.eulerAngles.z);
		
		// Within 5° of yaw the gun snaps onto the target and returns true, which lets FixedUpdate
		// call Shoot.
		if (Mathf.Abs(Mathf.DeltaAngle(tMainGun.transform.rotation.eulerAngles.y, toRotation.eulerAngles.y)) <= 5.0f){
			tMainGun.transform.eulerAngles = new Vector3(MinAngle(MaxXAngleMuzzle, toRotation.eulerAngles.x), toRotation.eulerAngles.y, toRotation.eulerAngles.z);
			return true;
		}
		return false;
	}
	
	public virtual void FindTarget() {
		// Units without gun power never target.
		if (GunPower == 0 || csArena.theArena == null) return;
		if (bAutoFire) unitTarget = csArena.theArena.FindTarget(this, tGunMuzzle[nShoot % tGunMuzzle.Length].position);
		// With no target, or with auto fire off, the gun eases back to its rest rotation.
		if (unitTarget == null || !bAutoFire) tMainGun.localRotation = Quaternion.Lerp(tMainGun.localRotation, Quaternion.identity, Time.deltaTime * 6.0f);
	}
	
	public bool CheckTarget(csUnitBase target) {
		// Threat limits targets to the Threat source. Sight range applies only to undetected
		// targets. Gun range is measured from the next muzzle, and ground between muzzle and
		// target blocks the shot.
		if (target == null || target.IsCloaking || !target.IsAlive || !bAutoFire) return false;
		csEffect working;
		if (IsSuffering(Skill.Threat, out working) && working.ridFrom != target.RID) return false;
		float rDist = (GetRadarOrigin - target.posCenter).magnitude;
		if ((!target.IsDetected) && rDist > Sight_Range) return false;
		Vector3 posMuzzle = tGunMuzzle[nShoot % tGunMuzzle.Length].position;
		rDist = (posMuzzle - target.posCenter).magnitude;
		if (rDist > Gun_Range) return false;
		if (Physics.Linecast(posMuzzle, target.posCenter, 1 << (int)csUnitBase.Layer.Ground)) return false;
		return true;
	}
	
	public bool AddEffectOnBullet(csUnitBase.Skill type, int RID, float dTime, int nSkillLevel) {
		// Allows at most one queued effect per type; a duplicate returns false.
		for (int i=0; i<effectOnBullet.Count; ++i) if (((csEffect)effectOnBullet[i]).type == type) return false;
		effectOnBullet.Add(new csEffect(type, RID, dTime, nSkillLevel));
		return true;
	}
	 
	public virtual void ShootEffect (int idMuzzle, Vector3 pos) {
		if (pfMuzzleEffect) {
			// Keeps one effect object per muzzle, created on first use and restarted by
			// deactivating and reactivating it.
			if (goMuzzleEffect == null) goMuzzleEffect = new GameObject[tGunMuzzle.Length];
			if (goMuzzleEffect[idMuzzle]==null) goMuzzleEffect[idMuzzle]  = (GameObject)Instantiate(pfMuzzleEffect);
			else goMuzzleEffect[idMuzzle].SetActive(false);
			goMuzzleEffect[idMuzzle].transform.parent = tMainGun;
			goMuzzleEffect[idMuzzle].transform.localRotation = Quaternion.identity;
			goMuzzleEffect[idMuzzle].transform.position = pos;
			goMuzzleEffect[idMuzzle].SetActive(true);
		}		
	}

	public void Shoot() {
		float rCool = GunCoolTime;
		// RapidFire halves the cooldown, which is measured in realtime.
		if (IsSuffering(Skill.RapidFire)) rCool *= 0.5f;
			if (tmShoot + rCool > Time.realtimeSinceStartup || !bAutoFire) return;
		int idMuzzle = nShoot++ % tGunMuzzle.Length;
		Vector3 posMuzzle = tGunMuzzle[idMuzzle].position;
		// Reuses a pooled projectile from the arena, or instantiates one and registers it.
		GameObject goPrj = csArena.theArena.FindInstance(pfBullet);
		if (goPrj == null) goPrj = csArena.theArena.AddInstance(Instantiate(pfBullet) as GameObject);
		goPrj.layer = IsRedTeam ? (int)csUnitBase.Layer.RedBullet : (int)csUnitBase.Layer.BlueBullet;
		csProjectile prj = goPrj.GetComponent<csProjectile>();
		if (effectOnBullet.Count > 0) {
			prj.addtionalEffects = new ArrayList();
			prj.addtionalEffects.AddRange(effectOnBullet);
			effectOnBullet.Clear();
		}
		prj.SetMaxSpeed(MaxPrjSpeed);
		// Splitting power into width and height keeps their product equal to GunPower.
		prj.dmg_width = GunPower / GunPiercing;
		prj.dmg_height = GunPiercing;
		prj.ridFrom = RID;
		prj.Resume();
		// Parenting to the gun places and orients the projectile, then moves it dzMuzzle forward
		// along the gun's z axis before detaching it.
		goPrj.transform.parent = tMainGun;
		goPrj.transform.localRotation = Quaternion.identity;
		goPrj.transform.position = posMuzzle;
		goPrj.transform.localPosition = new Vector3(goPrj.transform.localPosition.x, goPrj.transform.localPosition.y, goPrj.transform.localPosition.z + dzMuzzle);
		ShootEffect(idMuzzle, goPrj.transform.position);
		csEffect working;
		if (IsSuffering(Skill.AreaAttackBoost, out working)) {
			switch(csGame.nRevision) {
			case 0 : prj.dmg_width *= 1.5f * working.nSkillLevel;break;
			// In revision 0 damage width is multiplied by 1.5 × level; later it is multiplied by 1
			// + 0.5 × level, so level 2 doubles it.
			default : prj.dmg_width *= 0.5f * working.nSkillLevel + 1.0f; break;
			}
		}
		// Force proportional to mass gives every projectile the same acceleration.
		if (goPrj.rigidbody) goPrj.rigidbody.AddRelativeForce(Vector3.forward * 2500.0f * goPrj.rigidbody.mass);
		goPrj.transform.parent = null;
		PlayOneShot(sndShoot);
		tmShoot = Time.realtimeSinceStartup;
	}
	
	public override void FixedUpdate() {
		base.FixedUpdate();
		if (isCloaking) {
			float offset = Mathf.Cos(Time.time);
			matCloaking.mainTextureOffset = new Vector2(offset, offset);
		} else if (clothFlag && clothFlag.activeSelf) {
			// Pushes the flag opposite to the unit's velocity so it trails behind.
			clothFlag.GetComponent<InteractiveCloth>().externalAcceleration = - rigidbody.velocity;      
		}
		UpdateEffect();
		// Runs before the alive check, so charges refill while the unit is dead or locked down;
		// each cooldown period adds one charge and restarts the clock.
		for (int i=0; i<2; ++i) if (nLeftAux[i] < nAccAux[i]) {
				if ((Time.realtimeSinceStartup - tmAuxUsed[i]) / tmAuxCool[i] >= 1.0f) {
					nLeftAux[i]++;
					tmAuxUsed[i] = Time.realtimeSinceStartup;
				}
			}
		if (!IsAlive || IsSuffering(Skill.LockDownShot)) return;
		// On the non-receiving side, falling below -100 kills the unit, pauses sync and broadcasts
		// a Destroyed event credited to itself.
		if (transform.position.y < -100 && health_point > 0 && !isSyncReceiver) {
			health_point = 0;
			PauseSync();
			csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.Destroyed, RID, RID);
			return;
		}
		// A target requested over the network is taken only if it is on the other team and passes
		// CheckTarget.
		if (netInput != null && netInput.unitNewTarget != null && netInput.unitNewTarget.IsRedTeam != IsRedTeam && CheckTarget(netInput.unitNewTarget)) unitTarget = netInput.unitNewTarget;
		if (unitTarget) {
			if (CheckTarget(unitTarget)) {
				if (AimGun (unitTarget)) Shoot();
			} else {
				unitTarget = null;
				_AimRID = 0;
			}
		} else {
			FindTarget();
		}
		// Units without netInput run AutomaticUpdate and skip the input and roll-over handling
		// below.
		if (netInput == null) {AutomaticUpdate(); return;}
		for (int i=0; i<2; ++i) {
			// Reports recharge progress to the UI; a full slot shows 1.
			float rCool = (Time.realtimeSinceStartup - tmAuxUsed[i]) / tmAuxCool[i];
			if (nLeftAux[i] < nAccAux[i]) {
				if (rCool >= 1.0f) {nLeftAux[i]++; tmAuxUsed[i] = Time.realtimeSinceStartup; rCool = 0;}
			} else rCool = 1.0f;
			if (localInput) localInput.SetCoolTime(i, Mathf.Clamp(rCool, 0, 1), nLeftAux[i], nAccAux[i]);
		}
		
		float tq;
		float angle;
		if (localInput) {
			tq = localInput.vertical;
			angle = localInput.horizontal;
		} else {
			tq = netInput.vertical;
			angle = netInput.horizontal;
		}
		// Rush replaces the throttle with BoosterMutiplier.
		if (goBooster && IsSuffering(Skill.Rush)) tq = BoosterMutiplier;
		// When input is released, the throttle falls back to ltq, which is nonzero only if acc had
		// reached ±1, so the unit keeps cruising at full. At throttle 1, acc rises from 0 to 1 in
		// 0.5 s.
		if (tq == 0) {
			tq = ltq;
			if (ltq == 0) bf = float.MaxValue;
		} 
		else {
			bf = 0;
			acc = Mathf.Clamp(acc + tq * Time.deltaTime * 2, -1, 1);
			if (Mathf.Abs(acc) == 1.0f) ltq = acc; else ltq = 0;
		}
		NextFrame(tq, angle);
		// Only when spin about z is under 1 rad/s. If the unit stays upside down for more than 3
		// s, pitch and roll are zeroed and yaw is kept.
		if (RID>=0 && (int)rigidbody.angularVelocity.z == 0) {
			float rDot = Vector3.Dot(transform.up, Vector3.up);
			if (rDot <= 0) {
				tRollOver += Time.deltaTime;
				if (tRollOver > 3.0) {
					Vector3 euler = transform.localRotation.eulerAngles;
					euler.x = 0; euler.z = 0;
					transform.localRotation = Quaternion.Euler(euler); 
				}
			} else tRollOver = 0;
		}
	}
	
	/// <summary>
	/// Hook for subclasses to drive the unit from throttle and steering.
	/// </summary>
	public virtual void NextFrame(float tq, float angle) {
	}
	
	public virtual void AutomaticUpdate() {}
	
	public override void OnDestroyed (int byRID) {
		base.OnDestroyed (byRID);
		UpdateGauge();
		if (engineSound && csMobileHelper.bEffect) engineSound.Stop();
		// Every effect is ended with zero duration before the list is cleared, so all flags,
		// materials and FX are reset.
		foreach(csEffect e in effects) { e.tDuration = 0; OnEndEffect(e); }
		effects.Clear();
		nDeath++;
		// Kill credit needs positive RIDs for both units and no self-kill. An assist is counted
		// only if FindAssist returns a positive RID.
		if (RID>0 && byRID>0 && byRID != RID) {
			csUnitBase killer = csArena.theArena.GetUnit(byRID);
			if (killer!=null) killer.nKill++;
		}
		if (damages!=null) {
			int assistRID = FindAssist(byRID);
			if (assistRID > 0) {
				csUnitBase assist = csArena.theArena.GetUnit(assistRID);
				if (assist != null) assist.nAssist++;
			}
		}
		// Notifies the arena during combat, or the tower-defence controller otherwise.
		if (csArena.theArena.Stage == csArena.StageEnum.Combat) csArena.theArena.OnSomeoneDead(this, byRID);
		else if (csTDControl.theTD != null) csTDControl.theTD.OnSomeoneDead(this, byRID);
	}
	
	public virtual void OnRevive() {
		if (engineSound && engineSound.isActiveAndEnabled && csMobileHelper.bEffect) engineSound.Play();
		// Calls base.Reset rather than this class's Reset, so skill charges, spec and materials
		// are kept.
		base.Reset();
		foreach(csEffect e in effects) { e.tDuration = 0; OnEndEffect(e); }
		effects.Clear();
		UpdateGauge();
		if (rigidbody && !rigidbody.isKinematic) {
			rigidbody.angularVelocity = Vector3.zero;
			rigidbody.velocity = Vector3.zero;
		}
		if (csArena.theArena != null) csArena.theArena.OnSomeoneRevived(this);
		// Smoke is cleared through ReduceDamagedEffect only once a unit material exists.
		if (matUsed != null) ReduceDamagedEffect();
		if (clothFlag && clothFlag.activeSelf) {
			InteractiveCloth cloth = clothFlag.GetComponent<InteractiveCloth>();
			cloth.density = 0.02f;
			cloth.density = 0.01f;
	 	}
		if (marker) marker.OnRespawn();
	}
}
