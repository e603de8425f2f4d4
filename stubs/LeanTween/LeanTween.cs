// A small replacement for the LeanTween library, not the real thing: the tweens the game
// starts (move, path move, scale, rotate, alpha), advanced once per Engine.Frame.
using System;
using System.Collections.Generic;
using UnityEngine;

// Easing and loop kinds.
public enum LeanTweenType
{
	linear,
	easeOutQuad,
	easeInQuad,
	once,
	clamp,
	pingPong
}

// A path of cubic Bezier segments, 4 points each.
public class LTBezierPath
{
	public Vector3[] pts;

	public LTBezierPath(Vector3[] pts)
	{
		this.pts = pts;
	}
}

// Starts and runs tweens.
public static class LeanTween
{
	static readonly List<LTDescr> s_tweens = new List<LTDescr>();
	static bool s_inited;

	// Auto-init happens on first use; a second init does nothing.
	public static void init(int maxSimultaneousTweens)
	{
		s_inited = true;
	}

	public static LTDescr move(GameObject gameObject, Vector3 to, float time)
	{
		LTDescr d = Add(gameObject, LTDescr.Kind.Move, time);
		d.m_to = to;
		return d;
	}

	// Keeps the object's current z.
	public static LTDescr move(GameObject gameObject, Vector2 to, float time)
	{
		LTDescr d = Add(gameObject, LTDescr.Kind.Move, time);
		d.m_to = to;
		d.m_keepZ = true;
		return d;
	}

	// Along the cubic segments of to (4 points each), at constant speed; empty completes at once.
	public static LTDescr move(GameObject gameObject, Vector3[] to, float time)
	{
		LTDescr d = Add(gameObject, LTDescr.Kind.Path, time);
		d.SetPath(to);
		return d;
	}

	public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
	{
		LTDescr d = Add(gameObject, LTDescr.Kind.Scale, time);
		d.m_to = to;
		return d;
	}

	// eulerAngles to the absolute target, by the shortest angle.
	public static LTDescr rotate(GameObject gameObject, Vector3 to, float time)
	{
		LTDescr d = Add(gameObject, LTDescr.Kind.Rotate, time);
		d.m_to = to;
		return d;
	}

	// SpriteRenderer color.a.
	public static LTDescr alpha(GameObject gameObject, float to, float time)
	{
		LTDescr d = Add(gameObject, LTDescr.Kind.Alpha, time);
		d.m_to = new Vector3(to, 0f, 0f);
		return d;
	}

	// Removes every tween of the object; with callOnComplete, calls their Action onComplete.
	public static void cancel(GameObject gameObject, bool callOnComplete)
	{
		List<LTDescr> removed = new List<LTDescr>();
		foreach (LTDescr d in s_tweens) {
			if (!d.m_removed && (object)d.m_go == (object)gameObject) {
				d.m_removed = true;
				removed.Add(d);
			}
		}
		if (callOnComplete) {
			foreach (LTDescr d in removed) {
				if (d.m_onComplete != null) {
					d.m_onComplete();
				}
			}
		}
	}

	public static bool isTweening(GameObject gameObject)
	{
		foreach (LTDescr d in s_tweens) {
			if (!d.m_removed && (object)d.m_go == (object)gameObject) {
				return true;
			}
		}
		return false;
	}

	static LTDescr Add(GameObject gameObject, LTDescr.Kind kind, float time)
	{
		if (!s_inited) {
			init(400);
		}
		LTDescr d = new LTDescr(gameObject, kind, time);
		s_tweens.Add(d);
		return d;
	}

	// Engine.Frame step 5: every tween in creation order; tweens added meanwhile wait a frame.
	internal static void UpdateAll(float dt)
	{
		int count = s_tweens.Count;
		for (int i = 0; i < count; i++) {
			LTDescr d = s_tweens[i];
			if (d.m_removed) {
				continue;
			}
			if (d.m_go == null) {
				d.m_removed = true;
				continue;
			}
			d.Advance(dt);
		}
		s_tweens.RemoveAll(d => d.m_removed);
	}

	internal static void ResetAll()
	{
		s_tweens.Clear();
		s_inited = false;
	}
}

// One tween; the set* methods chain.
public class LTDescr
{
	internal enum Kind { Move, Path, Scale, Rotate, Alpha }

	const int SAMPLES_PER_SEGMENT = 32;

	internal readonly GameObject m_go;
	readonly Kind m_kind;
	readonly float m_time;
	internal Vector3 m_to;
	internal bool m_keepZ;
	internal bool m_removed;
	internal Action m_onComplete;
	Action<object> m_onCompleteObject;
	object m_onCompleteParam;
	LeanTweenType m_ease = LeanTweenType.linear;
	LeanTweenType m_loopType = LeanTweenType.once;
	int m_loopCount;
	bool m_orientToPath2d;
	bool m_started;
	float m_passed;
	int m_direction = 1;
	Vector3 m_from;
	// path: points sampled along the curve and the arc length up to each
	Vector3[] m_samples;
	float[] m_lengths;

	internal LTDescr(GameObject go, Kind kind, float time)
	{
		m_go = go;
		m_kind = kind;
		m_time = time;
	}

	public LTDescr setOnComplete(Action onComplete)
	{
		m_onComplete = onComplete;
		return this;
	}

	public LTDescr setOnComplete(Action<object> onComplete)
	{
		m_onCompleteObject = onComplete;
		return this;
	}

	public LTDescr setOnCompleteParam(object onCompleteParam)
	{
		m_onCompleteParam = onCompleteParam;
		return this;
	}

	public LTDescr setEase(LeanTweenType easeType)
	{
		m_ease = easeType;
		return this;
	}

	public LTDescr setOrientToPath2d(bool doesOrient2d)
	{
		m_orientToPath2d = doesOrient2d;
		return this;
	}

	public LTDescr setRepeat(int repeat)
	{
		m_loopCount = repeat;
		if (repeat > 1 && m_loopType == LeanTweenType.once) {
			m_loopType = LeanTweenType.clamp;
		}
		return this;
	}

	// Alone: forever. After setRepeat(n): n legs in all, alternating direction.
	public LTDescr setLoopPingPong()
	{
		m_loopType = LeanTweenType.pingPong;
		if (m_loopCount == 0) {
			m_loopCount = -1;
		}
		return this;
	}

	// Segments [p0, ctrl near end, ctrl near start, p1], as LeanTween's LTBezierPath reads them,
	// sampled for constant speed along the arc length.
	internal void SetPath(Vector3[] pts)
	{
		int segments = pts.Length / 4;
		if (segments == 0) {
			return;
		}
		m_samples = new Vector3[segments * SAMPLES_PER_SEGMENT + 1];
		m_lengths = new float[m_samples.Length];
		m_samples[0] = pts[0];
		int n = 1;
		for (int s = 0; s < segments; s++) {
			Vector3 p0 = pts[s * 4];
			Vector3 c1 = pts[s * 4 + 2];
			Vector3 c2 = pts[s * 4 + 1];
			Vector3 p1 = pts[s * 4 + 3];
			for (int k = 1; k <= SAMPLES_PER_SEGMENT; k++) {
				float t = (float)k / SAMPLES_PER_SEGMENT;
				float u = 1f - t;
				m_samples[n] = p0 * (u * u * u) + c1 * (3f * u * u * t) + c2 * (3f * u * t * t) + p1 * (t * t * t);
				m_lengths[n] = m_lengths[n - 1] + Vector3.Distance(m_samples[n - 1], m_samples[n]);
				n++;
			}
		}
	}

	internal void Advance(float dt)
	{
		if (m_kind == Kind.Path && m_samples == null) {
			Complete();
			return;
		}
		if (!m_started) {
			m_started = true;
			Capture();
		}
		m_passed += dt;
		bool legDone = m_passed >= m_time - 0.00001f;
		float ratio = legDone || m_time <= 0f ? 1f : m_passed / m_time;
		float r = m_direction > 0 ? ratio : 1f - ratio;
		Apply(Ease(r));
		if (!legDone) {
			return;
		}
		if (m_loopType == LeanTweenType.once || m_loopCount == 1) {
			Complete();
			return;
		}
		if (m_loopCount > 0) {
			m_loopCount--;
		}
		if (m_loopType == LeanTweenType.pingPong) {
			m_direction = -m_direction;
		}
		m_passed = 0f;
	}

	// The final value is already applied; remove, then the callback.
	void Complete()
	{
		m_removed = true;
		if (m_onComplete != null) {
			m_onComplete();
		} else if (m_onCompleteObject != null) {
			m_onCompleteObject(m_onCompleteParam);
		}
	}

	void Capture()
	{
		Transform t = m_go.transform;
		switch (m_kind) {
		case Kind.Move:
			m_from = t.position;
			if (m_keepZ) {
				m_to.z = m_from.z;
			}
			break;
		case Kind.Scale:
			m_from = t.localScale;
			break;
		case Kind.Rotate:
			m_from = t.eulerAngles;
			m_to = new Vector3(m_from.x + Mathf.DeltaAngle(m_from.x, m_to.x),
				m_from.y + Mathf.DeltaAngle(m_from.y, m_to.y),
				m_from.z + Mathf.DeltaAngle(m_from.z, m_to.z));
			break;
		case Kind.Alpha:
			SpriteRenderer sr = m_go.GetComponent<SpriteRenderer>();
			if ((object)sr != null) {
				m_from = new Vector3(sr.color.a, 0f, 0f);
			}
			break;
		}
	}

	float Ease(float r)
	{
		switch (m_ease) {
		case LeanTweenType.easeInQuad:
			return r * r;
		case LeanTweenType.easeOutQuad:
			return 1f - (1f - r) * (1f - r);
		default:
			return r;
		}
	}

	void Apply(float e)
	{
		Transform t = m_go.transform;
		switch (m_kind) {
		case Kind.Move:
			t.position = Lerp(m_from, m_to, e);
			break;
		case Kind.Path:
			ApplyPath(t, e);
			break;
		case Kind.Scale:
			t.localScale = Lerp(m_from, m_to, e);
			break;
		case Kind.Rotate:
			t.eulerAngles = Lerp(m_from, m_to, e);
			break;
		case Kind.Alpha:
			SpriteRenderer sr = m_go.GetComponent<SpriteRenderer>();
			if ((object)sr != null) {
				Color c = sr.color;
				c.a = m_from.x + (m_to.x - m_from.x) * e;
				sr.color = c;
			}
			break;
		}
	}

	void ApplyPath(Transform t, float e)
	{
		int last = m_samples.Length - 1;
		float d = m_lengths[last] * e;
		int j = 0;
		while (j < last - 1 && m_lengths[j + 1] < d) {
			j++;
		}
		Vector3 a = m_samples[j];
		Vector3 b = m_samples[Math.Min(j + 1, last)];
		float seg = m_lengths[Math.Min(j + 1, last)] - m_lengths[j];
		float f = seg > 0f ? Mathf.Clamp01((d - m_lengths[j]) / seg) : 1f;
		t.position = Lerp(a, b, f);
		if (m_orientToPath2d && seg > 0f) {
			Vector3 dir = b - a;
			t.eulerAngles = new Vector3(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
		}
	}

	static Vector3 Lerp(Vector3 a, Vector3 b, float t)
	{
		return a + (b - a) * t;
	}
}
