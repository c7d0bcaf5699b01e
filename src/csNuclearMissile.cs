/*
 * Flies a launched missile through a state machine that Update advances once per frame: it pushes
 * off its pod, climbs to cruise height, flies level until it is above the target, then drops. A
 * collision switches it to Nuking, and the next Update applies the area damage and destroys the
 * missile. The launcher calls SetInfo right after spawning it, which is before Start runs, so
 * Start already knows the team and target when it decides whether to show the minimap marker and
 * trail. OnDestroy removes that marker on every destroy path.
 */
using UnityEngine;

public class csNuclearMissile : csDestructable {
    enum State
    {
        Launching,
        Fly2Sky,
        Fly2Destination,
        Fly2Ground,
        Nuking,
        AfterEffect,
    }
    State state;

    csUnitBase unitLaucher;
    Vector3 posDestination;

    GameObject goNuking;
    GameObject goMarker;

    public Object pfExplodeEffect;
    public GameObject goTrail;

    public float fullDamageRange = 50;

    public float damageWidth = 1000;
    public float damageHeight = 100;

    Transform tFlame;

    Vector3 vNext;

    /// <summary>
    /// Takes the team from the launcher, because Start compares bRedTeam with the local team.
    /// fModifier later scales only the full-damage radius.
    /// </summary>
    public void SetInfo(csUnitBase unitLaucher, Vector3 posDestination, float fModifier)
    {
        this.unitLaucher = unitLaucher;
        this.posDestination = posDestination;
        this.fModifier = fModifier;
        bRedTeam = unitLaucher.bRedTeam;
    }

    bool bRedTeam;
    float fModifier = 1;
    public override void Start()
    {
        base.Start();
        state = State.Launching;
        tFlame = transform.FindChild("Flame");

        if (bRedTeam == csArena.bMyTeam)
        {
            goMarker = csArena.theArena.SetMinimapMarker(posDestination, csArena.MarkerType.Nuclear);
            goTrail.SetActive(true);
        }
        // Caps the missile's lifetime at 60 seconds. Reaching cruise height schedules a second,
        // 30-second destroy.
        Destroy(gameObject, 60);
    }

    public void OnDestroy()
    {
        if(goMarker)
            Destroy(goMarker);
    }

	public void Update ()
    {
        switch (state)
        {
            case State.Launching:
                // Thrust is scaled by mass and deltaTime, so the push does not depend on frame
                // rate. While the missile is still parented, localPosition.y is measured from the
                // missile pod.
                rigidbody.AddRelativeForce(Vector3.up * 1600 * rigidbody.mass * Time.deltaTime);
                if (transform.localPosition.y > 1.5f)
                {
                    state = State.Fly2Sky;
                    tFlame.gameObject.SetActive(true);
                    transform.parent = null;

                    // As a trigger, the missile gets no OnCollisionEnter during the climb and
                    // cruise. It becomes solid again only when it starts to descend.
                    collider.isTrigger = true;
                }
                break;
            case State.Fly2Sky:
                // Eases the missile back toward upright while it keeps pushing along its own up
                // axis.
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(0, 0, 0), Time.deltaTime);
                rigidbody.AddRelativeForce(Vector3.up * 1500 * rigidbody.mass * Time.deltaTime);
                if (transform.position.y > 300)
                {
                    if(audio.isPlaying)
                        audio.Stop();
                    state = State.Fly2Destination;
                    rigidbody.useGravity = false;
                    // Builds a level heading toward the target at the current height. The extra 90
                    // degrees about X points the missile's up axis, which is its thrust direction,
                    // along that heading.
                    vNext = new Vector3(posDestination.x, transform.position.y, posDestination.z) - transform.position;
                    transform.rotation = Quaternion.LookRotation(vNext) * Quaternion.Euler(90, 0, 0);
                    Destroy(gameObject, 30);
                }
                break;
            case State.Fly2Destination:
                // Sets the cruise speed to 32 units per second along the missile's up axis, with
                // gravity switched off.
                rigidbody.velocity = transform.up * 32 ;
                // Compares horizontal distance only. Once the missile is within 1 unit of the
                // point above the target, it stops, turns gravity back on and starts falling.
                if ((transform.position - new Vector3(posDestination.x, transform.position.y, posDestination.z)).magnitude < 1)
                {
                    rigidbody.useGravity = true;
                    rigidbody.velocity = Vector3.zero;
                    state = State.Fly2Ground;
                    transform.rotation = Quaternion.LookRotation(posDestination) * Quaternion.Euler(180,0, 0);
                    collider.isTrigger = false;
                }
                break;
            case State.Fly2Ground:
                rigidbody.AddRelativeForce(Vector3.up * 15* rigidbody.mass * Time.deltaTime);
                break;
            case State.Nuking:
                // The state changes before the hit is applied, so the damage is dealt in one frame
                // only.
                state = State.AfterEffect;
                // do hit effect
                csArena.theArena.DoAreaHit(unitLaucher.RID, goNuking.transform.position, fullDamageRange * fModifier, damageWidth, damageHeight); 
                Destroy(gameObject);
                break;
        }
    }

    void OnCollisionEnter(Collision col)
    {
        // Guards against extra contacts. The collider is also disabled right after, so only the
        // first impact spawns an effect.
        if (state != State.Nuking)
        {
            state = State.Nuking;
            rigidbody.velocity = Vector3.zero;
            rigidbody.isKinematic = true;
            renderer.enabled = false;
            transform.collider.enabled = false;
            goNuking = Instantiate( pfExplodeEffect ) as GameObject;
            // The explosion is placed at the first contact point, not at the planned target.
            goNuking.transform.position = col.contacts[0].point;
            // alter the camera back to unitLauncher
            unitLaucher.ResetCam();
        }
    }
}
