// Stand-in for UnityEngine (engine): Object base with Unity's null semantics, Instantiate (deep clone) and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string m_name = "";
		internal bool m_destroyed;
		public HideFlags hideFlags { get; set; }

		public virtual string name { get { return m_name; } set { m_name = value; } }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }
		public override bool Equals(object o) { return this == (o as Object); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static Object Instantiate(Object original)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (go == null && comp != null) go = comp.gameObject;
			if (go == null) {
				Object copy = (Object)original.MemberwiseClone();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = Cloner.Clone(go, go.transform.position, go.transform.rotation);
			return map[original];
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (go == null && comp != null) go = comp.gameObject;
			if (go == null) return Instantiate(original);
			Dictionary<Object, Object> map = Cloner.Clone(go, position, rotation);
			return map[original];
		}

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			Engine.ScheduleDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Engine.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			if (go != null) go.transform.root.gameObject.m_dontDestroy = true;
		}
	}

	// Deep clone of a GameObject hierarchy with its components (Instantiate).
	static class Cloner
	{
		static readonly Dictionary<Type, List<FieldInfo>> s_fields = new Dictionary<Type, List<FieldInfo>>();

		internal static Dictionary<Object, Object> Clone(GameObject root, Vector3 pos, Quaternion rot)
		{
			var map = new Dictionary<Object, Object>();
			var pairs = new List<KeyValuePair<Component, Component>>();
			var clones = new List<GameObject>();
			GameObject cr = CloneGo(root, null, map, pairs, clones);
			cr.name = root.name + "(Clone)";
			foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
			cr.transform.m_localPosition = pos;
			cr.transform.m_localRotation = rot;
			Engine.Register(clones);
			return map;
		}

		static GameObject CloneGo(GameObject src, Transform parent, Dictionary<Object, Object> map,
			List<KeyValuePair<Component, Component>> pairs, List<GameObject> clones)
		{
			GameObject c = new GameObject(src.name, false);
			c.tag = src.tag;
			c.layer = src.layer;
			c.isStatic = src.isStatic;
			c.hideFlags = src.hideFlags;
			c.m_activeSelf = src.m_activeSelf;
			map[src] = c;
			clones.Add(c);
			Transform st = src.transform, ct = c.transform;
			map[st] = ct;
			ct.m_localPosition = st.m_localPosition;
			ct.m_localRotation = st.m_localRotation;
			ct.m_localScale = st.m_localScale;
			if (parent != null) {
				ct.m_parent = parent;
				parent.m_children.Add(ct);
			}
			foreach (Component sc in src.m_components) {
				if (sc is Transform || sc.m_destroyed) continue;
				Component cc = (Component)Activator.CreateInstance(sc.GetType(), true);
				cc.m_gameObject = c;
				c.m_components.Add(cc);
				map[sc] = cc;
				pairs.Add(new KeyValuePair<Component, Component>(sc, cc));
			}
			foreach (Transform child in st.m_children.ToArray())
				if (!child.m_destroyed) CloneGo(child.gameObject, ct, map, pairs, clones);
			return c;
		}

		static List<FieldInfo> Fields(Type t)
		{
			List<FieldInfo> list;
			if (s_fields.TryGetValue(t, out list)) return list;
			list = new List<FieldInfo>();
			// Copies every instance field, private ones included unless marked NonSerialized,
			// stopping at the engine base types and skipping delegate fields. Unity's Instantiate
			// copies only serialized fields, such as public ones and those marked SerializeField.
			for (Type b = t; b != null && b != typeof(Component) && b != typeof(Object) && b != typeof(MonoBehaviour); b = b.BaseType) {
				foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					list.Add(f);
				}
			}
			s_fields[t] = list;
			return list;
		}

		static object Remap(object v, Dictionary<Object, Object> map)
		{
			Object o = v as Object;
			Object m;
			if (!ReferenceEquals(o, null) && map.TryGetValue(o, out m)) return m;
			return v;
		}

		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in Fields(src.GetType())) {
				object v = f.GetValue(src);
				if (v is Array) {
					Array a = (Array)((Array)v).Clone();
					if (a.Rank == 1 && !a.GetType().GetElementType().IsValueType)
						for (int i = 0; i < a.Length; i++) a.SetValue(Remap(a.GetValue(i), map), i);
					v = a;
				} else if (v is IList && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
					IList l = (IList)Activator.CreateInstance(v.GetType());
					foreach (object e in (IList)v) l.Add(Remap(e, map));
					v = l;
				} else {
					v = Remap(v, map);
				}
				f.SetValue(dst, v);
			}
		}
	}
}
