/*
 * Draws GUI lines as a rotated 1x1 texture, either in raw GUI pixels or in coordinates relative to
 * a screen-space area. Initialize must run first. The Camera-only overload switches to pixel mode,
 * while the Bounds and GameObject overloads project a world box to GUI coordinates and store its
 * width, height and top-left corner; DrawLine then treats points as fractions of that box.
 * DrawLine remembers its end point so the DrawLineTo overloads can continue a polyline. The
 * drawing calls change GUI state, so they belong inside OnGUI.
 */
using UnityEngine;

public class csGraphics
{
	Vector2	ptOrg 		= Vector2.zero; // 기준 화면 Translate
	/// <summary>
	/// Holds the end point in the caller's units, before scaling, so DrawLineTo scales it again
	/// together with the new point.
	/// </summary>
	Vector2	ptLast		= Vector2.zero; // 그린 선들 마지막 좌표
	float	ASW, ASH; 					// 기준 가로 세로 화면
	public	Texture2D lineTex; 			// 라인 드로잉 텍스춰
	Camera	myCam;
	bool	bGUICompatible;

	public csGraphics(){}

	public void Initialize(GameObject go, Camera cam)
	{
		Initialize(GetBounds(go.transform), cam);		
	}

	public void Initialize(Bounds b, Camera cam)
	{
		this.myCam = cam;
		
		// Because GUI y grows downward, the world max corner has the smaller GUI y. Example: ptLB
		// (100, 400) and ptRT (300, 150) give ASW 200, ASH 250 and origin (100, 150).
		Vector2 ptLB = WorldToScreenPoint(b.min);
		Vector2 ptRT = WorldToScreenPoint(b.max);
		
		this.ASW = ptRT.x - ptLB.x;
		this.ASH = ptLB.y - ptRT.y;
		
		this.Translate(ptLB.x, ptRT.y);
	}

	public void Initialize(Camera cam) // GUI를 위해
	{
		this.myCam = cam;
		ASW = cam.pixelWidth;// 윈도우 크기
		ASH = cam.pixelHeight;
		bGUICompatible = true;
	}

	public static Vector2 WorldToScreenPoint( Camera cam, Vector3 v ) // for GUI
	{
		Vector3 vOut = cam.WorldToScreenPoint(v);
		// Flips y from Unity's bottom-up screen space to GUI's top-down space; with pixelHeight
		// 480, screen y 100 becomes 380.
		return new Vector2(vOut.x, cam.pixelHeight - vOut.y);
	}

	public Vector2 WorldToScreenPoint( Vector3 v ) // for GUI
	{
		Vector3 vOut = myCam.WorldToScreenPoint(v);
		return new Vector2(vOut.x, myCam.pixelHeight - vOut.y);
	}

	
	public void Translate(float x, float y)
	{
		this.ptOrg = new Vector2(x, y);
	}
	
	public void Translate(Vector2 ptOrg)
	{
		this.ptOrg = ptOrg;
	}
	
	public static Bounds GetBounds(Transform t)
	{
		Bounds bound;
		
		if( t.renderer ) // 또는 gameObject.renderer
		{
			bound = t.renderer.bounds;
		}
		else
		{
			bound = new Bounds(t.position, Vector3.zero);
		}

		for(int i = 0; i < t.childCount; i++)
		{
			Transform subT 	= t.GetChild(i);
			
			// Only the child's own active flag is checked here; the recursion applies the same
			// check at each deeper level.
			if( subT.gameObject.activeSelf == false )
				continue;
			if( subT.GetComponent<csMsText>() != null ) // ms text는 제외
				continue;
			
			Bounds b = GetBounds(subT);
			
			if( b.size != Vector3.zero )
			{
				// A zero-size start, as for a transform without a renderer, is replaced by the
				// first non-empty child, so the parent's own position is not included.
				if( bound.size == Vector3.zero ) // 최초
				{
					bound = b; 
				}
				else
				{
					bound.Encapsulate(b);
				}
			}
		}

		return bound;
	}
	
	public static Bounds RecursiveMeshBB(GameObject go)
	{
		MeshFilter[] mesh_Filters = go.GetComponentsInChildren<MeshFilter>();		

		if( mesh_Filters.Length > 0 )
		{
			// Each mesh's local-space bounds are merged as given, with no transform applied; with
			// no meshes an empty Bounds is returned.
			Bounds bBound = mesh_Filters[0].mesh.bounds;
			
			for(int i = 1; i < mesh_Filters.Length; i++)
			{
				bBound.Encapsulate(mesh_Filters[i].mesh.bounds);
			}
			
			return bBound;
		}
		return new Bounds();
	}

	public void DrawLine(Vector2 pointA, Vector2 pointB)
	{
		DrawLine(pointA, pointB, GUI.contentColor, 1);
	}

	public void DrawLine(Vector2 pointA, Vector2 pointB, Color color)
	{
		DrawLine(pointA, pointB, color, 1);
	}

	public void DrawLine(Vector2 pointA, Vector2 pointB, float width)
	{
		DrawLine(pointA, pointB, GUI.contentColor, width);
	}

	public void DrawLine(float x0, float y0, float x1, float y1)
	{
		DrawLine(new Vector2(x0, y0), new Vector2(x1, y1), GUI.contentColor, 1);
	}
	public void DrawLine(float x0, float y0, float x1, float y1, Color color)
	{
		DrawLine(new Vector2(x0, y0), new Vector2(x1, y1), color, 1);
	}	
	public void DrawLine(float x0, float y0, float x1, float y1, float width)
	{
		DrawLine(new Vector2(x0, y0), new Vector2(x1, y1), GUI.contentColor, width);
	}

	public void DrawLine(Vector2 pointA, Vector2 pointB, Color color, float width)
	{
		ptLast = pointB;
		
		if( !bGUICompatible )
		{
			// Example: ASW 200, origin x 100 and pointA.x 0.25 give 150, truncated to an integer
			// pixel.
			pointA.x =  (int)(pointA.x * ASW + ptOrg.x);
			pointA.y =  (int)(pointA.y * ASH + ptOrg.y); // DirectX는 Y축이 화면 안쪽이 +, 즉 윈도우 Y축이 +
			pointB.x =	(int)(pointB.x * ASW + ptOrg.x);
			pointB.y =	(int)(pointB.y * ASH + ptOrg.y);
		}
		

		if( !lineTex )
		{
			lineTex = new Texture2D(1, 1);
		}
		Color savecolor = GUI.color;
		GUI.color = color;
		Matrix4x4 savematrix = GUI.matrix;
		float angle = Mathf.Atan2(pointB.y-pointA.y, pointB.x-pointA.x) * Mathf.Rad2Deg;
		float length = (pointA - pointB).magnitude;
		// Rotating around pointA lets the unrotated rect that starts there lie along the line; the
		// matrix and colour are restored afterwards so later GUI calls are unaffected.
		GUIUtility.RotateAroundPivot(angle, pointA);
		GUI.DrawTexture(new Rect(pointA.x, pointA.y, length, width), lineTex);
		GUI.matrix = savematrix;
		GUI.color = savecolor;
	}

	public void DrawLineTo(float x, float y)
	{
		// This overload draws with width 2, where the others default to 1.
		DrawLine(ptLast, new Vector2(x, y), GUI.contentColor, 2);
	}
	public void DrawLineTo(float x, float y, Color color)
	{
		DrawLine(ptLast, new Vector2(x, y), color, 1);
	}	
	public void DrawLineTo(float x, float y, float width)
	{
		DrawLine(ptLast, new Vector2(x, y), GUI.contentColor, width);
	}
}
