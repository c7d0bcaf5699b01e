/*
 * Draws a six-axis radar chart as a runtime mesh and labels its axes. Start fills the labels from
 * a '|'-separated localized string, which must have at least as many parts as there are labels.
 * Callers set each axis with SetRatio and then call UpdateSpec. UpdateSpec clears the current mesh
 * and builds a new one from the six ratios, with normals and per-vertex tangents computed.
 */
using UnityEngine;
using System.Collections.Generic;

public class csHexaInfo : csMobileHelper
{
    public csMsText[] infos;

    private MeshFilter filter;
    /// <summary>
    /// Per-axis scale for indices 0..5, running from the top toward +x; a value of 1 puts that
    /// vertex on the full radius.
    /// </summary>
    public float[] ratio = new float[6];

	public override void Start ()
	{
        base.Start();

        string[] strs = csText.get(csText.Type.GARAGE_UNITSPEC).Split(new char[]{'|'});
        for(int i=0; i<infos.Length; i++)
            infos[i].UpdateText(strs[i]);
	}

    public void SetRatio(int n, float v)
    {
        // n must be 0..5 or the array index throws; nothing is redrawn until UpdateSpec is called.
        ratio[n] = v;
    }

    public void UpdateSpec()
    {
        if(filter==null)
            filter = GetComponent<MeshFilter>();

        filter.mesh.Clear();
        filter.mesh = CreateHexagon(0.5f, -1f, ratio);
    }

    /// <summary>
    /// Rim vertex i sits at i*60 degrees from +y toward +x, scaled by v[i]*r; with r = 0.5 and v[1]
    /// = 1 it lands at (0.433, 0.25, 0). Vertex 6 is the centre, moved to z = h. Each triangle (6,
    /// i, i+1 mod 6) is therefore one face of a shallow pyramid.
    /// </summary>
    private Mesh CreateHexagon(float r, float h, float[] v)
    {
		Mesh hexa = new Mesh ();
		hexa.name = "HexaInfo";
        var vertices = new List<Vector3> ();
        var uv = new List<Vector2> ();
        var tri = new List<int> ();

		float x, y;
		float rad = Mathf.PI / 3;
		for (int i = 0; i < 6; i++) {
			x = Mathf.Sin (i * rad);
            y = Mathf.Cos (i * rad);

			vertices.Add (new Vector3 (x*v[i]*r, y*v[i]*r, 0));
			// UVs use the unscaled directions, so texture coordinates stay fixed whatever the
			// ratios are, and no triangle's UV area is zero even when a ratio is.
			uv.Add (new Vector2 (x * 0.5f + 0.5f, y * 0.5f + 0.5f));

            tri.Add (6);
			tri.Add (i);
			tri.Add ((i + 1) % 6);
		}
		vertices.Add (new Vector3 (0, 0, h));
		uv.Add (new Vector2 (0.5f, 0.5f));

        hexa.vertices = vertices.ToArray();
        hexa.uv = uv.ToArray();
        hexa.triangles = tri.ToArray();
        hexa.RecalculateNormals();

        TangentSolver(hexa);

        return hexa;
    }

    /// <summary>
    /// For every triangle, finds the directions in which texture u and v increase across its
    /// surface and adds them to the triangle's three vertices. Then, per vertex, it makes the u
    /// direction perpendicular to the normal. It stores in w whether the v direction agrees with
    /// normal cross tangent (1) or not (-1).
    /// </summary>
    private static void TangentSolver(Mesh theMesh)
    {
        int vertexCount = theMesh.vertexCount;
        Vector3[] vertices = theMesh.vertices;
        Vector3[] normals = theMesh.normals;
        Vector2[] texCoords = theMesh.uv;
        int[] triangles = theMesh.triangles;
        int triangleCount = triangles.Length/3;
        Vector4[] tangents = new Vector4[vertexCount];
        Vector3[] tan1 = new Vector3[vertexCount];
        Vector3[] tan2 = new Vector3[vertexCount];
        int tri = 0;
        for (int i = 0; i < triangleCount; i++)
        {
            int i1 = triangles[tri];
            int i2 = triangles[tri + 1];
            int i3 = triangles[tri + 2];
            
            Vector3 v1 = vertices[i1];
            Vector3 v2 = vertices[i2];
            Vector3 v3 = vertices[i3];
            
            Vector2 w1 = texCoords[i1];
            Vector2 w2 = texCoords[i2];
            Vector2 w3 = texCoords[i3];
            
            float x1 = v2.x - v1.x;
            float x2 = v3.x - v1.x;
            float y1 = v2.y - v1.y;
            float y2 = v3.y - v1.y;
            float z1 = v2.z - v1.z;
            float z2 = v3.z - v1.z;
            
            float s1 = w2.x - w1.x;
            float s2 = w3.x - w1.x;
            float t1 = w2.y - w1.y;
            float t2 = w3.y - w1.y;
            
            // Inverse of the UV determinant. Collinear UVs would make it infinite, which the fixed
            // hexagon UVs above rule out.
            float r = 1.0f / (s1 * t2 - s2 * t1);
            Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r,
                (t2 * z1 - t1 * z2) * r);
            Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r,
                (s1 * z2 - s2 * z1) * r);
            tan1[i1] += sdir;
            tan1[i2] += sdir;
            tan1[i3] += sdir;
            tan2[i1] += tdir;
            tan2[i2] += tdir;
            tan2[i3] += tdir;
            tri += 3;
        }
        for (long i = 0; i < vertexCount; ++i)
        {
            Vector3 n = normals[i];
            Vector3 t = tan1[i];
            Vector3.OrthoNormalize(ref n, ref t);
            tangents[i].x = t.x;
            tangents[i].y = t.y;
            tangents[i].z = t.z;
            tangents[i].w = (Vector3.Dot(Vector3.Cross(n, t), tan2[i]) < 0.0) ? -1.0f : 1.0f;
        }
        theMesh.tangents = tangents;
    }
}
