// Plain stand-in for the Unity engine, not the real thing: Transform with a parent/child
// hierarchy that is translation-only.
using System.Collections.Generic;

namespace UnityEngine
{
	// Position, scale and rotation of a GameObject, and its place in the hierarchy.
	// Translation-only hierarchy: world position = parent world position + localPosition.
	// The parent's rotation and scale do NOT affect children; rotation and scale are local only.
	public class Transform : Component
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		Vector3 m_localPosition;

		internal Transform()
		{
		}

		public Vector3 localPosition {
			get { return m_localPosition; }
			set { m_localPosition = value; }
		}

		public Vector3 position {
			get {
				if ((object)m_parent == null) {
					return m_localPosition;
				}
				return m_parent.position + m_localPosition;
			}
			set {
				if ((object)m_parent == null) {
					m_localPosition = value;
				} else {
					m_localPosition = value - m_parent.position;
				}
			}
		}

		public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

		public Quaternion localRotation { get; set; } = Quaternion.identity;

		// The object's own rotation in degrees (parents do not rotate children here).
		public Vector3 eulerAngles {
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value.x, value.y, value.z); }
		}

		public Transform parent {
			get { return m_parent; }
			set { SetParent(value); }
		}

		// Keeps the world position.
		public void SetParent(Transform newParent)
		{
			Vector3 world = position;
			if ((object)m_parent != null) {
				m_parent.m_children.Remove(this);
			}
			m_parent = newParent;
			if ((object)newParent != null) {
				newParent.m_children.Add(this);
			}
			position = world;
			if (gameObject.activeInHierarchy) {
				Engine.WakeSubtree(gameObject);
			} else {
				Engine.StopInactiveCoroutines();
			}
		}

		// A direct child by name, inactive ones included; null if absent.
		public Transform FindChild(string name)
		{
			foreach (Transform t in m_children) {
				if (!t.m_destroyed && t.gameObject.name == name) {
					return t;
				}
			}
			return null;
		}
	}
}
