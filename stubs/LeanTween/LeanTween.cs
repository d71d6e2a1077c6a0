// Stand-in for LeanTween (tween library): LeanTween, LTDescr, LeanTweenType.
// Tweens run over game time (Time.deltaTime) from the frame after the call (armed in LateUpdate), driven by a hidden
// DontDestroyOnLoad object. Each frame sets the interpolated value (linear; punch and shake swing
// out and back), at the end sets the end value, calls the update callback, then onComplete.
// Delay, loop count, ping-pong, clamp loops and repeat work as in LeanTween; cancelled tweens and
// tweens whose object was destroyed call nothing more.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
	linear, easeOutQuad, easeInQuad, easeInOutQuad, easeOutQuint, easeInSine, easeOutSine, easeInOutSine,
	easeInExpo, easeOutExpo, easeInOutExpo, easeInCirc, easeOutCirc, easeOutBounce, easeInBack, easeOutBack,
	easeShake, punch, once, clamp, pingPong
}

public class LTDescr
{
	internal enum Kind { Move, MovePath, MoveLocal, MoveLocalX, MoveLocalY, MoveLocalZ, RotateAround, RotateLocal, RotateY, RotateZ, Scale, Alpha, Value, ValueObject, ValueVector3, Callback }

	static int s_nextId;

	internal Kind kind;
	internal GameObject target;
	internal bool hasTarget;
	internal bool armed;
	internal bool done;
	internal float time, delay, passed;
	internal float direction = 1f;
	internal int loopCount;
	internal LeanTweenType loopType = LeanTweenType.once;
	internal LeanTweenType ease = LeanTweenType.linear;
	internal Vector3 from, to, axis;
	internal Vector3[] path;
	internal bool started;
	internal float lastAngle;
	internal Action<float> onUpdateFloat;
	internal Action<float, object> onUpdateFloatObject;
	internal Action<Vector3> onUpdateVector3;
	internal object onUpdateParam;
	internal Action onComplete;
	internal Action<object> onCompleteObject;

	public int id { get; private set; }

	internal LTDescr() { id = ++s_nextId; }

	public LTDescr setDelay(float delay) { this.delay = delay; return this; }
	public LTDescr setEase(LeanTweenType easeType) { ease = easeType; return this; }
	public LTDescr setLoopClamp()
	{
		loopType = LeanTweenType.clamp;
		if (loopCount == 0) loopCount = -1;
		return this;
	}
	public LTDescr setLoopPingPong()
	{
		loopType = LeanTweenType.pingPong;
		if (loopCount == 0) loopCount = -1;
		return this;
	}
	public LTDescr setLoopCount(int loopCount)
	{
		if (loopType == LeanTweenType.once) loopType = LeanTweenType.clamp;
		this.loopCount = loopCount;
		return this;
	}
	public LTDescr setRepeat(int repeat)
	{
		loopCount = repeat;
		if (repeat != 0 && repeat != 1 && loopType == LeanTweenType.once) loopType = LeanTweenType.clamp;
		return this;
	}
	public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
	public LTDescr setOnComplete(Action<object> onComplete) { onCompleteObject = onComplete; return this; }
	public LTDescr setOnUpdateParam(object onUpdateParam) { this.onUpdateParam = onUpdateParam; return this; }
	public void cancel() { done = true; }

	// ------------------------------------------------------------------ running

	// Advances by dt; returns false once finished (completed, cancelled or target gone).
	internal bool Step(float dt)
	{
		if (done) return false;
		if (hasTarget && target == null) { done = true; return false; }
		if (delay > 0f) {
			delay -= dt;
			if (delay > 0f) return true;
			dt = -delay;
			delay = 0f;
		}
		if (!started) { Begin(); started = true; }
		passed += dt;
		if (passed < time) {
			Apply(direction > 0f ? passed / time : 1f - passed / time);
			return true;
		}
		// a leg ended
		if (loopType == LeanTweenType.once || loopCount == 1) {
			Apply(direction > 0f ? 1f : 0f);
			done = true;
			if (onComplete != null) onComplete();
			if (onCompleteObject != null) onCompleteObject(null);
			return false;
		}
		if (loopCount > 1) loopCount--;
		if (loopType == LeanTweenType.pingPong) {
			Apply(direction > 0f ? 1f : 0f);
			direction = -direction;
		} else {
			Apply(1f);
		}
		passed = 0f;
		return true;
	}

	// Start values are read when the tween starts (after its delay), as LeanTween does.
	void Begin()
	{
		Transform t = hasTarget ? target.transform : null;
		switch (kind) {
			case Kind.Move: from = t.position; break;
			case Kind.MovePath: from = path[0]; to = path[path.Length - 1]; break;
			case Kind.MoveLocal: from = t.localPosition; break;
			case Kind.MoveLocalX: from = new Vector3(t.localPosition.x, 0f, 0f); break;
			case Kind.MoveLocalY: from = new Vector3(t.localPosition.y, 0f, 0f); break;
			case Kind.MoveLocalZ: from = new Vector3(t.localPosition.z, 0f, 0f); break;
			case Kind.RotateLocal: from = t.localEulerAngles; break;
			case Kind.RotateY: from = new Vector3(t.localEulerAngles.y, 0f, 0f); break;
			case Kind.RotateZ: from = new Vector3(t.localEulerAngles.z, 0f, 0f); break;
			case Kind.Scale: from = t.localScale; break;
			case Kind.Alpha:
				Renderer r = target.GetComponent<Renderer>();
				from = new Vector3(r != null ? r.material.color.a : 1f, 0f, 0f);
				break;
		}
	}

	/// <summary>
	/// Only punch and easeShake change the curve in this stub, both as a single sine hump out and
	/// back. Every other ease type, such as easeOutQuad, easeInBack or easeOutBounce, runs
	/// linearly. LeanTween instead applies each named easing curve.
	/// </summary>
	float Eased(float ratio)
	{
		if (ease == LeanTweenType.punch || ease == LeanTweenType.easeShake) return Mathf.Sin(ratio * Mathf.PI);
		return ratio;
	}

	void Apply(float ratio)
	{
		float e = Eased(ratio);
		Vector3 v = from + (to - from) * e;
		Transform t = hasTarget ? target.transform : null;
		switch (kind) {
			case Kind.Move: t.position = v; break;
			case Kind.MovePath: t.position = PathPoint(e); break;
			case Kind.MoveLocal: t.localPosition = v; break;
			case Kind.MoveLocalX: t.localPosition = new Vector3(v.x, t.localPosition.y, t.localPosition.z); break;
			case Kind.MoveLocalY: t.localPosition = new Vector3(t.localPosition.x, v.x, t.localPosition.z); break;
			case Kind.MoveLocalZ: t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, v.x); break;
			case Kind.RotateAround:
				float angle = to.x * e;
				t.rotation = Quaternion.AngleAxis(angle - lastAngle, axis) * t.rotation;
				lastAngle = angle;
				break;
			case Kind.RotateLocal: t.localEulerAngles = v; break;
			case Kind.RotateY: t.localEulerAngles = new Vector3(t.localEulerAngles.x, v.x, t.localEulerAngles.z); break;
			case Kind.RotateZ: t.localEulerAngles = new Vector3(t.localEulerAngles.x, t.localEulerAngles.y, v.x); break;
			case Kind.Scale: t.localScale = v; break;
			case Kind.Alpha:
				Renderer r = target.GetComponent<Renderer>();
				if (r != null) {
					Color c = r.material.color;
					c.a = v.x;
					r.material.color = c;
				}
				break;
			case Kind.Value: onUpdateFloat(v.x); break;
			case Kind.ValueObject: onUpdateFloatObject(v.x, onUpdateParam); break;
			case Kind.ValueVector3: onUpdateVector3(v); break;
		}
	}

	// cubic Bezier segments: start, control, control, end (, control, control, end ...)
	Vector3 PathPoint(float ratio)
	{
		int segments = Math.Max(1, (path.Length - 1) / 3);
		float f = Mathf.Clamp01(ratio) * segments;
		int s = Math.Min((int)f, segments - 1);
		float u = f - s;
		int i = s * 3;
		if (i + 3 >= path.Length) return path[path.Length - 1];
		float w = 1f - u;
		return path[i] * (w * w * w) + path[i + 1] * (3f * w * w * u) + path[i + 2] * (3f * w * u * u) + path[i + 3] * (u * u * u);
	}
}

public class LeanTween
{
	static readonly List<LTDescr> s_tweens = new List<LTDescr>();
	static LeanTweenRunner s_runner;

	static LTDescr Add(GameObject gameObject, LTDescr.Kind kind, float time)
	{
		if (s_runner == null) {
			GameObject go = new GameObject("~LeanTween");
			go.hideFlags = HideFlags.HideAndDontSave;
			UnityEngine.Object.DontDestroyOnLoad(go);
			s_runner = go.AddComponent<LeanTweenRunner>();
		}
		LTDescr d = new LTDescr();
		d.kind = kind;
		d.target = gameObject;
		d.hasTarget = gameObject != null;
		d.time = time;
		s_tweens.Add(d);
		return d;
	}

	// One frame: every armed tween advances by Time.deltaTime, in creation order.
	internal static void Update()
	{
		float dt = Time.deltaTime;
		foreach (LTDescr d in s_tweens.ToArray()) {
			if (d.done || !d.armed) continue;
			try {
				d.Step(dt);
			} catch (Exception e) {
				d.done = true;
				Debug.LogException(e);
			}
		}
		s_tweens.RemoveAll(d => d.done);
	}

	// Tweens made up to the end of a frame start moving in the next one, never in the frame of the call.
	internal static void Arm()
	{
		foreach (LTDescr d in s_tweens) d.armed = true;
	}

	public static LTDescr move(GameObject gameObject, Vector3 to, float time) { return AddVector(gameObject, LTDescr.Kind.Move, to, time); }

	public static LTDescr move(GameObject gameObject, Vector3[] to, float time)
	{
		LTDescr d = Add(gameObject, LTDescr.Kind.MovePath, time);
		d.path = to;
		return d;
	}

	public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) { return AddVector(gameObject, LTDescr.Kind.MoveLocal, to, time); }
	public static LTDescr moveLocalX(GameObject gameObject, float to, float time) { return AddFloat(gameObject, LTDescr.Kind.MoveLocalX, to, time); }
	public static LTDescr moveLocalY(GameObject gameObject, float to, float time) { return AddFloat(gameObject, LTDescr.Kind.MoveLocalY, to, time); }
	public static LTDescr moveLocalZ(GameObject gameObject, float to, float time) { return AddFloat(gameObject, LTDescr.Kind.MoveLocalZ, to, time); }
	public static LTDescr rotateY(GameObject gameObject, float to, float time) { return AddFloat(gameObject, LTDescr.Kind.RotateY, to, time); }
	public static LTDescr rotateZ(GameObject gameObject, float to, float time) { return AddFloat(gameObject, LTDescr.Kind.RotateZ, to, time); }
	public static LTDescr alpha(GameObject gameObject, float to, float time) { return AddFloat(gameObject, LTDescr.Kind.Alpha, to, time); }

	public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
	{
		LTDescr d = AddFloat(gameObject, LTDescr.Kind.RotateAround, add, time);
		d.axis = axis;
		return d;
	}

	public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time) { return AddVector(gameObject, LTDescr.Kind.RotateLocal, to, time); }
	public static LTDescr scale(GameObject gameObject, Vector3 to, float time) { return AddVector(gameObject, LTDescr.Kind.Scale, to, time); }

	public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
	{
		LTDescr d = AddFloat(gameObject, LTDescr.Kind.Value, to, time);
		d.from = new Vector3(from, 0f, 0f);
		d.onUpdateFloat = callOnUpdate;
		return d;
	}

	public static LTDescr value(GameObject gameObject, Action<float, object> callOnUpdate, float from, float to, float time)
	{
		LTDescr d = AddFloat(gameObject, LTDescr.Kind.ValueObject, to, time);
		d.from = new Vector3(from, 0f, 0f);
		d.onUpdateFloatObject = callOnUpdate;
		return d;
	}

	public static LTDescr value(GameObject gameObject, Action<Vector3> callOnUpdate, Vector3 from, Vector3 to, float time)
	{
		LTDescr d = AddVector(gameObject, LTDescr.Kind.ValueVector3, to, time);
		d.from = from;
		d.onUpdateVector3 = callOnUpdate;
		return d;
	}

	public static LTDescr delayedCall(float delayTime, Action callback)
	{
		LTDescr d = Add(null, LTDescr.Kind.Callback, delayTime);
		d.onComplete = callback;
		return d;
	}

	public static LTDescr delayedCall(float delayTime, Action<object> callback)
	{
		LTDescr d = Add(null, LTDescr.Kind.Callback, delayTime);
		d.onCompleteObject = callback;
		return d;
	}

	public static bool isTweening(GameObject gameObject)
	{
		foreach (LTDescr d in s_tweens)
			if (!d.done && d.hasTarget && d.target == gameObject) return true;
		return false;
	}

	public static void cancel(GameObject gameObject)
	{
		foreach (LTDescr d in s_tweens)
			if (d.hasTarget && d.target == gameObject) d.done = true;
	}

	public static void cancel(GameObject gameObject, int uniqueId)
	{
		foreach (LTDescr d in s_tweens)
			if (d.id == uniqueId && d.hasTarget && d.target == gameObject) d.done = true;
	}

	static LTDescr AddFloat(GameObject gameObject, LTDescr.Kind kind, float to, float time)
	{
		return AddVector(gameObject, kind, new Vector3(to, 0f, 0f), time);
	}

	static LTDescr AddVector(GameObject gameObject, LTDescr.Kind kind, Vector3 to, float time)
	{
		LTDescr d = Add(gameObject, kind, time);
		d.to = to;
		return d;
	}
}

// The hidden per-frame driver of all tweens.
public class LeanTweenRunner : MonoBehaviour
{
	void Update() { LeanTween.Update(); }
	void LateUpdate() { LeanTween.Arm(); }
}
