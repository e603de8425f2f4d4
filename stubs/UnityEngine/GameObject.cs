// Plain stand-in for the Unity engine, not the real thing: GameObject with components,
// tag, activation and a by-name Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// A scene object: a Transform plus a list of components.
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		readonly Transform m_transform;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			Engine.RegisterGameObject(this);
		}

		public Transform transform {
			get { return m_transform; }
		}

		public string tag { get; set; } = "Untagged";

		public bool activeSelf {
			get { return m_activeSelf; }
		}

		public bool activeInHierarchy {
			get {
				if (!m_activeSelf) {
					return false;
				}
				Transform p = m_transform.parent;
				return (object)p == null || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) {
				return;
			}
			m_activeSelf = value;
			if (value) {
				Engine.WakeSubtree(this);
			} else {
				Engine.StopInactiveCoroutines();
			}
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components) {
				if (!c.m_destroyed && type.IsInstanceOfType(c)) {
					return c;
				}
			}
			return null;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		// Awake runs at once if the object is active in hierarchy, otherwise on first activation.
		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			m_components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null) {
				Engine.RegisterBehaviour(mb);
				if (activeInHierarchy) {
					Engine.Awake(mb);
				}
			}
			return c;
		}

		// An active, not destroyed object with that name, anywhere.
		public static GameObject Find(string name)
		{
			return Engine.FindGameObject(name);
		}
	}
}
