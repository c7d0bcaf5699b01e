using UnityEngine;

/// <summary>
/// Keeps a minimap arrow on a unit. Each LateUpdate copies the target's horizontal position and yaw
/// and sets the colour: yellow for the player, green for allies and red for enemies. Enemies show
/// only while detected. The marker deactivates when its unit dies, OnRespawn turns it back on, and
/// it destroys itself once the target is gone. SetUnit links the unit and picks the arrow shape.
/// </summary>
public class csMinimapMarker : MonoBehaviour
{
    public Transform target;
    public Transform arrow;
    public Transform focus;

    private csUnitBase unitTarget;

    public void OnRespawn()
    {
        gameObject.SetActive(true);
    }

    void LateUpdate()
    {
        if (target)
        {
            Vector3 p = target.transform.position;
            // The marker keeps its own height so it stays on the minimap plane.
            p.y = transform.position.y;
            transform.position = p;

            p = transform.eulerAngles;
            p.y = target.transform.eulerAngles.y;
            transform.eulerAngles = p;

            // Colour and visibility are updated only once both the linked unit and the player's
            // unit exist.
            if (unitTarget && csArena.theArena.myUnit)
            {
                if (unitTarget.IsRedTeam == csArena.theArena.myUnit.IsRedTeam)
                    arrow.renderer.material.color = unitTarget.RID == csGame.my.RID ? Color.yellow : Color.green;
                else
                    arrow.renderer.material.color = Color.red;

                if (unitTarget.IsAlive)
                    arrow.renderer.enabled = unitTarget.IsDetected || unitTarget.IsRedTeam == csArena.theArena.myUnit.IsRedTeam;
                else
                    gameObject.SetActive(false);
            }
        }
        else
            Destroy(gameObject);

        if (focus.gameObject.activeSelf)
        {
            focus.localScale = Vector3.MoveTowards(focus.localScale, Vector3.one * 150, Time.deltaTime * 100);
            float normalX = focus.localScale.x / 150;
            focus.renderer.material.SetColor("_TintColor", new Color(1, 1, 1, 1 - normalX));
            // The focus ring resets to zero after it grows, so the pulse repeats while it is
            // active.
            if (normalX > 0.99f)
                focus.localScale = Vector3.zero;
        }
    }

    public void SetUnit(csUnitBase unit, bool bMyTeam)
    {
        target = unit.transform;
        unitTarget = unit;
        unit.marker = this;

        // Units with zero HorsePower get a small rectangle; a minion gets a triangle even if it
        // also matches this check.
        if (unit.HorsePower == 0)
            arrow.GetComponent<MeshFilter>().mesh = CreateMesh(0.1f, -0.1f);

        if (unit.unitTag == csUnitBase.Type.Minion)
            arrow.GetComponent<MeshFilter>().mesh = CreateTriangle(0.1f, -0.1f);

        if (unit.bRedTeam == bMyTeam)
        {
            arrow.renderer.material.color = Color.green;
            // Allied arrows are lifted 10 world units above others.
            arrow.Translate(Vector3.up * 10, Space.World);

            if (unit.RID == csGame.my.RID)
            {
                arrow.renderer.material.color = Color.yellow;

                focus.gameObject.SetActive(true);
                // The player's own arrow is scaled to 80 and gets the pulsing focus ring.
                arrow.localScale = Vector3.one * 80;
            }
        }
        else
        {
            arrow.renderer.material.color = Color.red;
        }
    }

    /// <summary>
    /// Builds a quad from ±width and ±height at z 0.01. The UVs swap axes relative to the vertices,
    /// so the texture appears rotated on the quad.
    /// </summary>
    Mesh CreateMesh(float width, float height)
    {
        Mesh m = new Mesh();
        m.name = "ScriptedRectangle";
        m.vertices = new Vector3[] {
			new Vector3(-width, -height, 0.01f),
			new Vector3(width, -height, 0.01f),
			new Vector3(width, height, 0.01f),
			new Vector3(-width, height, 0.01f)
		};
        m.uv = new Vector2[] {
			new Vector2 (0, 0),
			new Vector2 (0, 1),
			new Vector2(1, 1),
			new Vector2 (1, 0)
		};
        m.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
        m.RecalculateNormals();

        return m;
    }

    /// <summary>
    /// Builds a triangle with its base at -height and its apex at (0, height).
    /// </summary>
    Mesh CreateTriangle(float width, float height)
    {
        Mesh m = new Mesh();
        m.name = "ScriptedTriangle";
        m.vertices = new Vector3[] {
			new Vector3(-width, -height, 0.01f),
			new Vector3(width, -height, 0.01f),
			new Vector3(0, height, 0.01f)
		};
        m.uv = new Vector2[] {
			new Vector2 (0, 0),
			new Vector2 (0, 1),
			new Vector2(1, 0.5f)
		};
        m.triangles = new int[] { 0, 1, 2};
        m.RecalculateNormals();

        return m;
    }



}
