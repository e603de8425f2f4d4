// Plain stand-in for the Unity engine, not the real thing: the frame loop that the host
// and the tests drive (Engine.Reset / Engine.Frame), plus Time.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	// Runs the simulated frames: lifecycle calls, coroutines, tweens, deferred destroys.
	public static class Engine
	{
		static readonly List<GameObject> s_gameObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<Object> s_pendingDestroy = new List<Object>();
		static readonly Dictionary<Type, MethodInfo[]> s_lifecycle = new Dictionary<Type, MethodInfo[]>();
		static readonly string[] s_lifecycleNames = { "Awake", "Start", "Update", "OnDestroy" };
		const int AWAKE = 0, START = 1, UPDATE = 2, ONDESTROY = 3;
		static int s_frameCount;

		// Simulated seconds: frames run so far times Time.deltaTime.
		public static float time {
			get { return s_frameCount * Time.deltaTime; }
		}

		internal static int frameCount {
			get { return s_frameCount; }
		}

		// Forgets every object (they then compare == null), behaviour, coroutine, tween,
		// input state and time; reseeds Random with 0 and resets LeanTween.
		public static void Reset()
		{
			foreach (GameObject go in s_gameObjects) {
				foreach (Component c in go.m_components) {
					c.m_destroyed = true;
				}
				go.m_destroyed = true;
			}
			s_gameObjects.Clear();
			s_behaviours.Clear();
			s_coroutines.Clear();
			s_pendingDestroy.Clear();
			s_frameCount = 0;
			Input.ResetState();
			Random.InitState(0);
			LeanTween.ResetAll();
		}

		// Runs one frame.
		public static void Frame()
		{
			// 1. input edges from what the host set
			Input.UpdateEdges();

			// behaviours created from here on wait for the next frame
			int count = s_behaviours.Count;

			// 2. Start, once, on active behaviours that have not started
			for (int i = 0; i < count; i++) {
				MonoBehaviour mb = s_behaviours[i];
				if (!mb.m_destroyed && !mb.m_started && mb.m_awoken && mb.gameObject.activeInHierarchy) {
					mb.m_started = true;
					Call(mb, START);
				}
			}

			// 3. Update on active behaviours, in creation order
			for (int i = 0; i < count; i++) {
				MonoBehaviour mb = s_behaviours[i];
				if (!mb.m_destroyed && mb.m_started && mb.gameObject.activeInHierarchy) {
					Call(mb, UPDATE);
				}
			}

			// 4. coroutines whose wait is over
			int nCo = s_coroutines.Count;
			for (int i = 0; i < nCo; i++) {
				Coroutine co = s_coroutines[i];
				if (co.m_done) {
					continue;
				}
				if (co.m_owner.m_destroyed || !co.m_owner.gameObject.activeInHierarchy) {
					co.m_done = true;
					continue;
				}
				if (co.IsReady()) {
					co.Step();
				}
			}
			s_coroutines.RemoveAll(c => c.m_done);

			// 5. tweens
			LeanTween.UpdateAll(Time.deltaTime);

			// 6. deferred destroys (OnDestroy may queue more; they go in the same step)
			while (s_pendingDestroy.Count > 0) {
				List<Object> list = new List<Object>(s_pendingDestroy);
				s_pendingDestroy.Clear();
				foreach (Object obj in list) {
					DestroyNow(obj);
				}
			}
			s_behaviours.RemoveAll(b => b.m_destroyed);
			s_gameObjects.RemoveAll(g => g.m_destroyed);
			s_coroutines.RemoveAll(c => c.m_done || c.m_owner.m_destroyed);

			// 7. time
			s_frameCount++;
		}

		internal static void RegisterGameObject(GameObject go)
		{
			s_gameObjects.Add(go);
		}

		internal static void RegisterBehaviour(MonoBehaviour mb)
		{
			s_behaviours.Add(mb);
		}

		internal static void AddCoroutine(Coroutine co)
		{
			s_coroutines.Add(co);
		}

		internal static void QueueDestroy(Object obj)
		{
			if ((object)obj != null && !obj.m_destroyed) {
				s_pendingDestroy.Add(obj);
			}
		}

		internal static GameObject FindGameObject(string name)
		{
			foreach (GameObject go in s_gameObjects) {
				if (!go.m_destroyed && go.name == name && go.activeInHierarchy) {
					return go;
				}
			}
			return null;
		}

		internal static void Awake(MonoBehaviour mb)
		{
			if (mb.m_awoken) {
				return;
			}
			mb.m_awoken = true;
			Call(mb, AWAKE);
		}

		// Awakes the not yet awoken behaviours of an object and its children that are now active.
		internal static void WakeSubtree(GameObject go)
		{
			if (!go.activeInHierarchy) {
				return;
			}
			foreach (Component c in go.m_components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if ((object)mb != null && !mb.m_destroyed) {
					Awake(mb);
				}
			}
			foreach (Transform child in go.transform.m_children.ToArray()) {
				WakeSubtree(child.gameObject);
			}
		}

		// Unity stops the coroutines of a behaviour whose object gets deactivated.
		internal static void StopInactiveCoroutines()
		{
			foreach (Coroutine co in s_coroutines) {
				if (!co.m_owner.gameObject.activeInHierarchy) {
					co.m_done = true;
				}
			}
		}

		static void DestroyNow(Object obj)
		{
			if (obj.m_destroyed) {
				return;
			}
			GameObject go = obj as GameObject;
			if ((object)go != null) {
				List<GameObject> all = new List<GameObject>();
				CollectSubtree(go, all);
				foreach (GameObject g in all) {
					foreach (Component c in g.m_components.ToArray()) {
						MonoBehaviour mb = c as MonoBehaviour;
						if ((object)mb != null && !mb.m_destroyed && mb.m_awoken) {
							Call(mb, ONDESTROY);
						}
					}
				}
				Transform parent = go.transform.m_parent;
				if ((object)parent != null) {
					parent.m_children.Remove(go.transform);
					go.transform.m_parent = null;
				}
				foreach (GameObject g in all) {
					foreach (Component c in g.m_components) {
						c.m_destroyed = true;
					}
					g.m_destroyed = true;
				}
				return;
			}
			Component comp = obj as Component;
			if ((object)comp != null) {
				if (comp is Transform) {
					return;
				}
				MonoBehaviour mb = comp as MonoBehaviour;
				if ((object)mb != null && mb.m_awoken) {
					Call(mb, ONDESTROY);
				}
				comp.gameObject.m_components.Remove(comp);
				comp.m_destroyed = true;
				return;
			}
			obj.m_destroyed = true;
		}

		static void CollectSubtree(GameObject go, List<GameObject> all)
		{
			all.Add(go);
			foreach (Transform child in go.transform.m_children) {
				CollectSubtree(child.gameObject, all);
			}
		}

		// Calls Awake/Start/Update/OnDestroy if the game class declares it (any access).
		static void Call(MonoBehaviour mb, int which)
		{
			MethodInfo m = GetLifecycle(mb.GetType())[which];
			if (m != null) {
				m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, null, null);
			}
		}

		static MethodInfo[] GetLifecycle(Type type)
		{
			MethodInfo[] methods;
			if (s_lifecycle.TryGetValue(type, out methods)) {
				return methods;
			}
			methods = new MethodInfo[s_lifecycleNames.Length];
			for (int i = 0; i < methods.Length; i++) {
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
					MethodInfo m = t.GetMethod(s_lifecycleNames[i],
						BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
						null, Type.EmptyTypes, null);
					if (m != null) {
						methods[i] = m;
						break;
					}
				}
			}
			s_lifecycle[type] = methods;
			return methods;
		}
	}

	// Fixed-step time.
	public static class Time
	{
		public static float deltaTime {
			get { return 0.02f; }
		}

		public static float time {
			get { return Engine.time; }
		}
	}

	// Wait instruction for coroutines.
	public class WaitForSeconds
	{
		internal readonly float m_seconds;

		public WaitForSeconds(float seconds)
		{
			m_seconds = seconds;
		}
	}

	// A running coroutine, owned by the behaviour that started it.
	public sealed class Coroutine
	{
		internal readonly MonoBehaviour m_owner;
		readonly System.Collections.IEnumerator m_routine;
		internal bool m_done;
		int m_yieldFrame;
		float m_yieldTime;
		float m_wait;

		internal Coroutine(MonoBehaviour owner, System.Collections.IEnumerator routine)
		{
			m_owner = owner;
			m_routine = routine;
		}

		// Runs to the next yield and records what it waits for.
		internal void Step()
		{
			if (!m_routine.MoveNext()) {
				m_done = true;
				return;
			}
			WaitForSeconds w = m_routine.Current as WaitForSeconds;
			m_wait = w != null ? w.m_seconds : 0f;
			m_yieldFrame = Engine.frameCount;
			m_yieldTime = Engine.time;
		}

		// A later frame, and at least the waited seconds passed (small tolerance for float steps).
		internal bool IsReady()
		{
			return Engine.frameCount > m_yieldFrame && Engine.time - m_yieldTime >= m_wait - 0.0001f;
		}
	}
}
