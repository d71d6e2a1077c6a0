// Stand-in for UnityEngine (engine): cameras (orthographic/perspective projection), box/sphere colliders, raycasts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		float m_aspect = -1f;

		public float aspect { get { return m_aspect > 0 ? m_aspect : (float)Screen.width / Screen.height; } set { m_aspect = value; } }

		public static Camera main
		{
			get
			{
				foreach (GameObject go in Engine.LiveObjects()) {
					if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
					foreach (Component c in go.m_components) {
						Camera cam = c as Camera;
						if (cam != null && !cam.m_destroyed && cam.enabled) return cam;
					}
				}
				return null;
			}
		}

		// camera-space point (x right, y up, z forward; no scale) <-> viewport
		Vector3 ViewportToLocal(Vector3 v)
		{
			float halfH = orthographic ? orthographicSize : v.z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector3((v.x * 2f - 1f) * halfH * aspect, (v.y * 2f - 1f) * halfH, v.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			return transform.position + transform.rotation * ViewportToLocal(v);
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float halfH = orthographic ? orthographicSize : l.z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			if (halfH == 0) halfH = 1e-6f;
			return new Vector3((l.x / (halfH * aspect) + 1f) * 0.5f, (l.y / halfH + 1f) * 0.5f, l.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z); }
		public Vector3 ViewportToScreenPoint(Vector3 v) { return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z); }
		public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(ScreenToViewportPoint(p)); }
		public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }

		public Ray ViewportPointToRay(Vector3 v)
		{
			if (orthographic) {
				v.z = nearClipPlane;
				return new Ray(ViewportToWorldPoint(v), transform.forward);
			}
			v.z = nearClipPlane;
			Vector3 o = ViewportToWorldPoint(v);
			return new Ray(o, o - transform.position);
		}
		public Ray ScreenPointToRay(Vector3 p) { return ViewportPointToRay(ScreenToViewportPoint(p)); }
	}

	public class Collider : Component
	{
		bool m_enabled = true;
		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			float d;
			if (!Intersect(ray, out d) || d > distance) return false;
			// Only the collider and distance are filled in here, whereas Unity's hit also reports
			// the world hit point and surface normal.
			hitInfo.collider = this;
			hitInfo.distance = d;
			return true;
		}

		internal virtual bool Intersect(Ray ray, out float dist) { dist = 0; return false; }
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override bool Intersect(Ray ray, out float dist)
		{
			dist = 0;
			Transform t = transform;
			Vector3 o = t.InverseTransformPoint(ray.origin) - center;
			Vector3 far = t.InverseTransformPoint(ray.origin + ray.direction) - center;
			Vector3 d = far - o; // local direction for one world unit of travel
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, hs = { Math.Abs(size.x) / 2, Math.Abs(size.y) / 2, Math.Abs(size.z) / 2 };
			for (int i = 0; i < 3; i++) {
				if (Math.Abs(ds[i]) < 1e-9) {
					if (os[i] < -hs[i] - 1e-5f || os[i] > hs[i] + 1e-5f) return false;
					continue;
				}
				float t1 = (-hs[i] - os[i]) / ds[i], t2 = (hs[i] - os[i]) / ds[i];
				if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
				if (t1 > tmin) tmin = t1;
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			if (tmax < 0) return false;
			// A ray that starts inside the box counts as a hit at distance 0 in this stub, whereas
			// Unity's raycasts do not detect a collider that contains the ray origin.
			dist = tmin < 0 ? 0 : tmin;
			return true;
		}
	}

	public sealed class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		internal override bool Intersect(Ray ray, out float dist)
		{
			dist = 0;
			Vector3 s = transform.lossyScale;
			float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			Vector3 c = transform.TransformPoint(center);
			Vector3 oc = ray.origin - c;
			float b = Vector3.Dot(oc, ray.direction);
			float q = oc.sqrMagnitude - r * r;
			float disc = b * b - q;
			if (disc < 0) return false;
			float sq = (float)Math.Sqrt(disc);
			float t = -b - sq;
			if (t < 0) t = -b + sq;
			if (t < 0) return false;
			// A negative q means the origin lies inside the sphere, and this stub then reports a
			// hit at distance 0, unlike Unity, which skips colliders the ray starts inside.
			if (q < 0) t = 0;
			dist = t;
			return true;
		}
	}


	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (GameObject go in Engine.LiveObjects()) {
				if (go.layer == 2 || !go.activeInHierarchy) continue;
				foreach (Component c in go.m_components) {
					Collider col = c as Collider;
					if (col == null || !col.enabled || col.m_destroyed) continue;
					RaycastHit h;
					if (col.Raycast(ray, out h, distance) && (!found || h.distance < hitInfo.distance)) {
						hitInfo = h;
						found = true;
					}
				}
			}
			return found;
		}
	}
}
