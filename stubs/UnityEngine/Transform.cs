// Stand-in for UnityEngine.Transform (not the engine): the hierarchy, Find by name or path, and plain
// positions (a child's world position is its parent's plus the parent's scale times its own; rotation
// is kept but does not move children).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		internal Vector3 m_local_position = Vector3.zero;
		internal Vector3 m_local_scale = Vector3.one;
		internal Quaternion m_local_rotation = Quaternion.identity;

		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get
			{
				Transform current = this;
				while (current.m_parent != null)
				{
					current = current.m_parent;
				}
				return current;
			}
		}

		public void SetParent(Transform new_parent) { SetParent(new_parent, true); }

		public void SetParent(Transform new_parent, bool world_position_stays)
		{
			if (new_parent == m_parent)
			{
				return;
			}
			Vector3 world_position = position;
			Vector3 world_scale = lossyScale;
			bool was_active = gameObject.activeInHierarchy;
			attach_to(new_parent);
			if (world_position_stays)
			{
				position = world_position;
				Vector3 parent_scale = m_parent == null ? Vector3.one : m_parent.lossyScale;
				m_local_scale = new Vector3(divide(world_scale.x, parent_scale.x), divide(world_scale.y, parent_scale.y), divide(world_scale.z, parent_scale.z));
			}
			if (was_active != gameObject.activeInHierarchy)
			{
				PlayerLoop.propagate_activity(gameObject, !was_active);
			}
		}

		/// <summary>
		/// Moves this transform under another without touching positions or the life cycle.
		/// </summary>
		internal void attach_to(Transform new_parent)
		{
			if (m_parent != null)
			{
				m_parent.m_children.Remove(this);
			}
			m_parent = new_parent;
			if (new_parent != null)
			{
				new_parent.m_children.Add(this);
			}
		}

		/// <summary>
		/// Finds a child by name, or a descendant by a path of names separated by '/'; inactive
		/// children are found too.
		/// </summary>
		public Transform Find(string path)
		{
			Transform current = this;
			foreach (string part in path.Split('/'))
			{
				if (part.Length == 0)
				{
					continue;
				}
				Transform next = null;
				foreach (Transform child in current.m_children)
				{
					if (child.name == part && is_alive(child.gameObject))
					{
						next = child;
						break;
					}
				}
				if (next == null)
				{
					return null;
				}
				current = next;
			}
			return current;
		}

		public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }

		public Vector3 localPosition { get { return m_local_position; } set { m_local_position = value; } }
		public Vector3 localScale { get { return m_local_scale; } set { m_local_scale = value; } }
		public Quaternion localRotation { get { return m_local_rotation; } set { m_local_rotation = value; } }

		public Vector3 lossyScale
		{
			get
			{
				Vector3 parent_scale = m_parent == null ? Vector3.one : m_parent.lossyScale;
				return new Vector3(parent_scale.x * m_local_scale.x, parent_scale.y * m_local_scale.y, parent_scale.z * m_local_scale.z);
			}
		}

		public Vector3 position
		{
			get
			{
				if (m_parent == null)
				{
					return m_local_position;
				}
				Vector3 scale = m_parent.lossyScale;
				Vector3 origin = m_parent.position;
				return new Vector3(origin.x + scale.x * m_local_position.x, origin.y + scale.y * m_local_position.y, origin.z + scale.z * m_local_position.z);
			}
			set
			{
				if (m_parent == null)
				{
					m_local_position = value;
					return;
				}
				Vector3 scale = m_parent.lossyScale;
				Vector3 origin = m_parent.position;
				m_local_position = new Vector3(divide(value.x - origin.x, scale.x), divide(value.y - origin.y, scale.y), divide(value.z - origin.z, scale.z));
			}
		}

		/// <summary>
		/// In this stub, rotation reads and writes the same local rotation as localRotation, and so
		/// do eulerAngles and Rotate, which add Euler angles. Unity's rotation and eulerAngles are
		/// world values that include the parents' rotations. Unity's Rotate turns the transform
		/// about its own axes by composing quaternions.
		/// </summary>
		public Quaternion rotation { get { return m_local_rotation; } set { m_local_rotation = value; } }

		public Vector3 eulerAngles { get { return m_local_rotation.eulerAngles; } set { m_local_rotation = Quaternion.Euler(value); } }

		public void Rotate(Vector3 euler_angles) { eulerAngles = eulerAngles + euler_angles; }

		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }

		/// <summary>
		/// This stub adds the translation straight to the local position. Unity's Translate, by
		/// default in Space.Self, moves the transform along its own rotated axes.
		/// </summary>
		public void Translate(Vector3 translation) { m_local_position = m_local_position + translation; }

		/// <summary>
		/// This stub returns the direction unchanged. Unity rotates it by the transform's world
		/// rotation.
		/// </summary>
		public Vector3 TransformDirection(Vector3 direction) { return direction; }

		private static float divide(float value, float by) { return by == 0.0f ? 0.0f : value / by; }
	}
}
