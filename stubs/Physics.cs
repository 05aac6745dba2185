// Stand-in for the Unity engine: physics, a small real approximation on world boxes (see README.md).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public abstract class Collider : Component
	{
		public bool isTrigger;
		public PhysicMaterial sharedMaterial;

		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

		public Bounds bounds => Box(transform.position, transform.rotation);

		/// <summary>
		/// Gives the nearest point of the world axis-aligned box, unlike Unity, which uses the
		/// collider's own shape, so points beside a rotated or capsule collider come out short of
		/// its surface.
		/// </summary>
		public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);

		// The world axis-aligned box of the shape with its transform at that pose.
		internal abstract Bounds Box(Vector3 position, Quaternion rotation);

		internal static Bounds MinMax(Vector3 lo, Vector3 hi) => new Bounds((lo + hi) / 2, hi - lo);
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;

		internal override Bounds Box(Vector3 position, Quaternion rotation)
		{
			Vector3 lo = position, hi = position;
			var m = Matrix4x4.TRS(position, rotation, transform.lossyScale);
			var v = sharedMesh ? sharedMesh.verts : new Vector3[0];
			for (int i = 0; i < v.Length; i++)
			{
				var p = m.MultiplyPoint3x4(v[i]);
				lo = i == 0 ? p : Vector3.Min(lo, p);
				hi = i == 0 ? p : Vector3.Max(hi, p);
			}
			return MinMax(lo, hi);
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f, height = 2;
		public int direction = 1;

		internal override Bounds Box(Vector3 position, Quaternion rotation)
		{
			Vector3 s = transform.lossyScale, axis = default;
			axis[direction] = 1;
			float r = radius * Mathf.Max(Mathf.Abs(s[(direction + 1) % 3]), Mathf.Abs(s[(direction + 2) % 3]));
			Vector3 c = position + rotation * Vector3.Scale(center, s), half = rotation * axis * Mathf.Max(height * Mathf.Abs(s[direction]) / 2 - r, 0);
			return MinMax(Vector3.Min(c - half, c + half) - Vector3.one * r, Vector3.Max(c - half, c + half) + Vector3.one * r);
		}
	}

	public class PhysicMaterial : Object
	{
		public float bounciness;
		public PhysicMaterialCombine bounceCombine;
	}

	public enum PhysicMaterialCombine
	{
		Average = 0,
		Minimum = 1,
		Multiply = 2,
		Maximum = 3
	}

	public enum ForceMode
	{
		Impulse = 1
	}

	public struct ContactPoint
	{
		public Vector3 point, normal;
		public float separation;
		public Collider thisCollider, otherCollider;
	}

	public class Collision
	{
		public ContactPoint[] contacts;
		public Vector3 impulse, relativeVelocity;
		public Rigidbody rigidbody;
		public Collider collider;
	}

	public class Rigidbody : Component
	{
		public float mass = 1, maxAngularVelocity = 7, maxDepenetrationVelocity = 10;
		public Vector3 velocity, angularVelocity;
		bool kinematic;
		public Quaternion inertiaTensorRotation = Quaternion.identity;
		Vector3? com, inertia;

		public bool isKinematic
		{
			get => kinematic;
			set
			{
				if (value)
				{
					velocity = angularVelocity = Vector3.zero;
				}
				kinematic = value;
			}
		}

		public Vector3 position { get => transform.position; set => transform.position = value; }

		public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

		public Vector3 centerOfMass { get => com ?? Quaternion.Inverse(rotation) * (Box().center - position); set => com = value; }

		public Vector3 worldCenterOfMass => position + rotation * centerOfMass;

		public Vector3 inertiaTensor { get => inertia ?? BoxInertia(Box().size); set => inertia = value; }

		Vector3 BoxInertia(Vector3 s) => new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (mass / 12);

		// The box filling the body's colliders (a unit box at the body when it has none).
		Bounds Box()
		{
			var boxes = GetComponentsInChildren<Collider>().Where(c => c.attachedRigidbody == this).Select(c => c.bounds).ToArray();
			if (boxes.Length == 0)
			{
				return new Bounds(position, Vector3.one);
			}
			var b = boxes[0];
			foreach (var k in boxes)
			{
				b.Encapsulate(k.min);
				b.Encapsulate(k.max);
			}
			return b;
		}

		public void ResetCenterOfMass() => com = null;

		public void ResetInertiaTensor()
		{
			inertia = null;
			inertiaTensorRotation = Quaternion.identity;
		}

		public void SetDensity(float density)
		{
			var s = Box().size;
			mass = density * s.x * s.y * s.z;
		}

		public Vector3 GetPointVelocity(Vector3 worldPoint) => velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
		{
			velocity += force / mass;
			AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
		}

		public void AddTorque(Vector3 torque, ForceMode mode)
		{
			var i = inertiaTensor;
			// Divides by the inertia tensor along world axes, ignoring both the body's rotation
			// and inertiaTensorRotation, which Unity applies.
			angularVelocity += new Vector3(torque.x / i.x, torque.y / i.y, torque.z / i.z);
		}

		internal float inverseMass => isKinematic ? 0 : 1 / Mathf.Max(mass, 1e-7f);

		internal void Step(float dt)
		{
			if (angularVelocity.magnitude > maxAngularVelocity)
			{
				angularVelocity = angularVelocity.normalized * maxAngularVelocity;
			}
			var c = worldCenterOfMass;
			var q = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity);
			position = c + q * (position - c) + velocity * dt;
			rotation = q * rotation;
		}
	}

	public static class Physics
	{
		static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		static Collider[] Active() => GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Collider>().Where(c => c).ToArray();

		public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA, Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
		{
			return Penetration(colliderA.Box(positionA, rotationA), colliderB.Box(positionB, rotationB), out direction, out distance);
		}

		static bool Penetration(Bounds a, Bounds b, out Vector3 direction, out float distance)
		{
			direction = Vector3.zero;
			distance = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				float up = b.max[i] - a.min[i], down = a.max[i] - b.min[i];
				if (up <= 0 || down <= 0)
				{
					direction = Vector3.zero;
					distance = 0;
					return false;
				}
				if (Mathf.Min(up, down) < distance)
				{
					distance = Mathf.Min(up, down);
					direction = Vector3.zero;
					direction[i] = up < down ? 1 : -1;
				}
			}
			return true;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			// Tests each active collider's world box rather than its shape as Unity does, so it
			// can include colliders Unity would leave out.
			return Active().Where(c => (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();
		}

		public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius)
		{
			return OverlapBox(Collider.MinMax(Vector3.Min(point0, point1) - Vector3.one * radius, Vector3.Max(point0, point1) + Vector3.one * radius));
		}

		public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents)
		{
			return OverlapBox(new Bounds(center, halfExtents * 2));
		}

		static Collider[] OverlapBox(Bounds box) => Active().Where(c => c.bounds.Intersects(box)).ToArray();

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			if (ignore)
			{
				ignored.Add((collider1, collider2));
				ignored.Add((collider2, collider1));
			}
			else
			{
				ignored.Remove((collider1, collider2));
				ignored.Remove((collider2, collider1));
			}
		}

		/// <summary>
		/// Always false in this stub, unlike Unity, which reports the layer collision matrix.
		/// </summary>
		public static bool GetIgnoreLayerCollision(int layer1, int layer2) => false;

		internal static void Simulate()
		{
			// Bodies move by their velocity alone, with no gravity or drag as Unity applies, and
			// overlapping colliders are never pushed apart, so maxDepenetrationVelocity has no
			// effect here.
			float dt = Time.fixedDeltaTime;
			var all = GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).ToArray();
			foreach (var r in all.OfType<Rigidbody>())
			{
				if (r && !r.isKinematic)
				{
					r.Step(dt);
				}
			}
			ignored.RemoveWhere(p => !p.Item1 || !p.Item2);
			var cols = all.OfType<Collider>().ToArray();
			var boxes = cols.Select(c => c.bounds).ToArray();
			var bodies = cols.Select(c => c.attachedRigidbody).ToArray();
			var now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < cols.Length; i++)
			{
				for (int j = i + 1; j < cols.Length; j++)
				{
					Collider a = cols[i], b = cols[j];
					Rigidbody ra = bodies[i], rb = bodies[j];
					if (ra == rb || !(ra && !ra.isKinematic || rb && !rb.isKinematic) || !a || !b || ignored.Contains((a, b)) || !Penetration(boxes[i], boxes[j], out var n, out var depth))
					{
						continue;
					}
					if (a.isTrigger || b.isTrigger)
					{
						// Only OnTriggerStay is sent, on each step the boxes overlap; Unity also
						// sends OnTriggerEnter and OnTriggerExit.
						Owner(a).Send("OnTriggerStay", b);
						if (b)
						{
							Owner(b).Send("OnTriggerStay", a);
						}
						continue;
					}
					now.Add((a, b));
					bool enter = !touching.Contains((a, b));
					Vector3 va = ra ? ra.velocity : Vector3.zero, vb = rb ? rb.velocity : Vector3.zero;
					float ia = ra ? ra.inverseMass : 0, ib = rb ? rb.inverseMass : 0, closing = Vector3.Dot(vb - va, n);
					// The impulse cancels the closing speed along the axis, so contacts never
					// bounce and PhysicMaterial bounciness is ignored, unlike Unity.
					float impulse = closing > 0 ? closing / (ia + ib) : 0;
					if (ra)
					{
						ra.velocity += n * (impulse * ia);
					}
					if (rb)
					{
						rb.velocity -= n * (impulse * ib);
					}
					var point = (Vector3.Max(boxes[i].min, boxes[j].min) + Vector3.Min(boxes[i].max, boxes[j].max)) / 2;
					Hit(a, b, rb, n, depth, point, impulse, va - vb, enter);
					Hit(b, a, ra, -n, depth, point, impulse, vb - va, enter);
				}
			}
			// Pairs that stop touching get no OnCollisionExit, which Unity sends.
			touching = now;
		}

		static GameObject Owner(Collider c)
		{
			var r = c.attachedRigidbody;
			return r ? r.gameObject : c.gameObject;
		}

		static void Hit(Collider self, Collider other, Rigidbody otherBody, Vector3 normal, float depth, Vector3 point, float impulse, Vector3 relativeVelocity, bool enter)
		{
			if (self)
			{
				var contact = new ContactPoint { point = point, normal = normal, separation = -depth, thisCollider = self, otherCollider = other };
				var collision = new Collision { contacts = new[] { contact }, impulse = normal * impulse, relativeVelocity = relativeVelocity, rigidbody = otherBody, collider = other };
				Owner(self).Send(enter ? "OnCollisionEnter" : "OnCollisionStay", collision);
			}
		}
	}
}
