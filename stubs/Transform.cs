// Stand-in for the Unity engine: the transform hierarchy (see README.md).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;
		Transform parentField;
		internal readonly List<Transform> children = new List<Transform>();

		internal Transform()
		{
		}

		public Transform parent
		{
			get { return parentField; }
			// Nothing here stops a descendant of this transform from being made its parent,
			// whereas Unity refuses such a parent.
			set
			{
				if (parentField == value)
				{
					return;
				}
				var p = position;
				var r = rotation;
				var s = lossyScale;
				SetParentRaw(value);
				position = p;
				rotation = r;
				localScale = Vector3.one;
				var ps = lossyScale;
				localScale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
				// Only OnTransformParentChanged is sent, to this transform and its descendants;
				// Unity also sends OnTransformChildrenChanged to the old and the new parent.
				SendParentChanged(this);
			}
		}

		static void SendParentChanged(Transform t)
		{
			t.gameObject.Send("OnTransformParentChanged", null);
			foreach (var child in t.children.ToArray())
			{
				SendParentChanged(child);
			}
		}

		internal void SetParentRaw(Transform value)
		{
			parentField?.children.Remove(this);
			parentField = value;
			value?.children.Add(this);
		}

		public Transform root
		{
			get { return parentField ? parentField.root : this; }
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public IEnumerator GetEnumerator()
		{
			// This loops over a copy of the child list taken at this call, while Unity's
			// enumerator reads the live children by index, so adding or removing children during a
			// loop behaves differently.
			return children.ToArray().GetEnumerator();
		}

		public bool IsChildOf(Transform other)
		{
			return this == other || (parentField && parentField.IsChildOf(other));
		}

		public Vector3 position
		{
			get { return parentField ? parentField.TransformPoint(localPosition) : localPosition; }
			set { localPosition = parentField ? parentField.InverseTransformPoint(value) : value; }
		}

		public Quaternion rotation
		{
			get { return parentField ? parentField.rotation * localRotation : localRotation; }
			set { localRotation = parentField ? Quaternion.Inverse(parentField.rotation) * value : value; }
		}

		public Vector3 lossyScale
		{
			get
			{
				var m = localToWorldMatrix;
				var back = Quaternion.Inverse(rotation);
				return new Vector3((back * (Vector3)m.GetColumn(0)).x, (back * (Vector3)m.GetColumn(1)).y, (back * (Vector3)m.GetColumn(2)).z);
			}
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
			set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				var local = Matrix4x4.TRS(localPosition, localRotation, localScale);
				return parentField ? parentField.localToWorldMatrix * local : local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return localToWorldMatrix.inverse; }
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			return localToWorldMatrix.MultiplyPoint3x4(point);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			return worldToLocalMatrix.MultiplyPoint3x4(point);
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		public Vector3 InverseTransformDirection(Vector3 direction)
		{
			return Quaternion.Inverse(rotation) * direction;
		}

		public Vector3 TransformVector(Vector3 vector)
		{
			return localToWorldMatrix.MultiplyVector(vector);
		}

		public Vector3 InverseTransformVector(Vector3 vector)
		{
			return worldToLocalMatrix.MultiplyVector(vector);
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			rotation = Quaternion.LookRotation(worldPosition - position, worldUp);
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			var q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
	}
}
