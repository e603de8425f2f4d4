// Plain stand-in for the Unity engine, not the real thing: the base Object with Unity's
// "fake null" (a destroyed object compares == null) and deferred Destroy.
namespace UnityEngine
{
	// What the editor hides; only used as a marker here.
	public enum HideFlags
	{
		HideInHierarchy = 1
	}

	// Marks a field hidden in the editor; has no effect here.
	[System.AttributeUsage(System.AttributeTargets.Field)]
	public class HideInInspector : System.Attribute
	{
	}

	// Base of every engine object.
	public class Object
	{
		internal bool m_destroyed;
		string m_name = "";

		public virtual string name {
			get { return m_name; }
			set { m_name = value; }
		}

		public HideFlags hideFlags { get; set; }

		// Both forms are deferred to the end of the current frame (Engine.Frame step 6).
		public static void Destroy(Object obj)
		{
			Engine.QueueDestroy(obj);
		}

		public static void DestroyObject(Object obj)
		{
			Engine.QueueDestroy(obj);
		}

		static bool IsNull(Object o)
		{
			return (object)o == null || o.m_destroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x);
			bool yNull = IsNull(y);
			if (xNull || yNull) {
				return xNull && yNull;
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object)) {
				return false;
			}
			return this == (other as Object);
		}

		public override int GetHashCode()
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}

		public override string ToString()
		{
			return name;
		}
	}
}
