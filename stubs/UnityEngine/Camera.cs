// Stand-in for the Unity 4 engine's UnityEngine.Camera: nothing is drawn; points are projected from the camera's fields and the screen size.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float depth;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

		// The first enabled camera tagged MainCamera.
		public static Camera main
		{
			get
			{
				foreach (Object o in FindObjectsOfType(typeof(Camera))) {
					Camera cam = (Camera)o;
					if (cam.enabled && cam.CompareTag("MainCamera")) return cam;
				}
				return null;
			}
		}

		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }

		float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }

		// Half the view's height at one unit in front of a perspective camera.
		float halfHeightAtOne { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

		Matrix4x4 cameraToWorld { get { return Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one); } }

		// x and y in pixels from the bottom left, z the distance in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 p = cameraToWorld.inverse.MultiplyPoint(position);
			float halfH = orthographic ? orthographicSize : p.z * halfHeightAtOne;
			float halfW = halfH * aspect;
			float nx = halfW != 0f ? p.x / halfW : 0f;
			float ny = halfH != 0f ? p.y / halfH : 0f;
			return new Vector3((nx + 1f) * 0.5f * pixelWidth, (ny + 1f) * 0.5f * pixelHeight, p.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			float nx = pixelWidth > 0 ? position.x / pixelWidth * 2f - 1f : 0f;
			float ny = pixelHeight > 0 ? position.y / pixelHeight * 2f - 1f : 0f;
			Matrix4x4 m = cameraToWorld;
			if (orthographic)
				return new Ray(m.MultiplyPoint(new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, 0f)), m.MultiplyVector(Vector3.forward));
			float h = halfHeightAtOne;
			return new Ray(transform.position, m.MultiplyVector(new Vector3(nx * h * aspect, ny * h, 1f)));
		}
	}
}
