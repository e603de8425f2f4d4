// Plain stand-in for the Unity engine, not the real thing: Component, Behaviour and
// MonoBehaviour (lifecycle methods are found by reflection in Engine).
using System;
using System.Collections;

namespace UnityEngine
{
	// Something attached to a GameObject.
	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject {
			get { return m_gameObject; }
		}

		public Transform transform {
			get { return m_gameObject.transform; }
		}

		public override string name {
			get { return m_gameObject.name; }
			set { m_gameObject.name = value; }
		}

		public string tag {
			get { return m_gameObject.tag; }
			set { m_gameObject.tag = value; }
		}

		public T GetComponent<T>()
		{
			return (T)(object)m_gameObject.GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			return m_gameObject.GetComponent(type);
		}
	}

	// A component that can be enabled; nothing more here.
	public class Behaviour : Component
	{
	}

	// Base of game scripts: Awake/Start/Update/OnDestroy are called by Engine, coroutines run here.
	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken;
		internal bool m_started;

		// Runs the iterator up to its first yield now; the rest in later frames (Engine.Frame step 4).
		// Like Unity, nothing starts on an object that is not active in hierarchy.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy) {
				return null;
			}
			Coroutine co = new Coroutine(this, routine);
			co.Step();
			if (!co.m_done) {
				Engine.AddCoroutine(co);
			}
			return co;
		}
	}
}
