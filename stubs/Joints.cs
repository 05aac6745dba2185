// Stand-in for the Unity engine: joints, which hold settings; no joint is solved (see README.md).
namespace UnityEngine
{
	public class Joint : Component
	{
		public Vector3 anchor, connectedAnchor, axis = Vector3.right;
		public bool autoConfigureConnectedAnchor = true, enablePreprocessing = true;
		internal Rigidbody body;
		internal bool connected;
		internal Quaternion rest;

		public Rigidbody connectedBody
		{
			get => body;
			set
			{
				body = value;
				rest = Relative();
				connected = true;
			}
		}

		// This object's rotation relative to the connected body (or the world).
		internal Quaternion Relative() => Quaternion.Inverse(body ? body.rotation : Quaternion.identity) * transform.rotation;
	}

	public class HingeJoint : Joint
	{
		public JointMotor motor;
		public JointSpring spring;
		public JointLimits limits;
		public bool useMotor, useSpring, useLimits;

		public float velocity
		{
			get
			{
				var own = GetComponent<Rigidbody>();
				var w = (own ? own.angularVelocity : Vector3.zero) - (body ? body.angularVelocity : Vector3.zero);
				return Vector3.Dot(w, transform.TransformDirection(axis).normalized) * Mathf.Rad2Deg;
			}
		}

		// The turn since the joint was connected, about its local axis, in degrees within [-180, 180].
		public float angle
		{
			get
			{
				if (!connected)
				{
					// A joint never given a connected body takes its rest rotation at this first
					// read, so that read gives 0 and later ones count from it, while Unity counts
					// from the rotation the joint started with.
					connectedBody = body;
				}
				var d = Quaternion.Inverse(rest) * Relative();
				float s = d.w < 0 ? -1 : 1;
				return 2 * Mathf.Atan2(s * Vector3.Dot(new Vector3(d.x, d.y, d.z), axis.normalized), s * d.w) * Mathf.Rad2Deg;
			}
		}
	}

	public class ConfigurableJoint : Joint
	{
		public ConfigurableJointMotion xMotion, yMotion, zMotion;
		public RotationDriveMode rotationDriveMode;
		public JointDrive slerpDrive = new JointDrive { maximumForce = float.MaxValue };
		public Quaternion targetRotation = Quaternion.identity;
	}

	public struct JointMotor
	{
		public float targetVelocity, force;
		public bool freeSpin;
	}

	public struct JointSpring
	{
		public float spring, damper, targetPosition;
	}

	public struct JointLimits
	{
		public float min, max, bounciness, bounceMinVelocity, contactDistance;
	}

	public struct JointDrive
	{
		public float positionSpring, positionDamper, maximumForce;
	}

	public enum ConfigurableJointMotion
	{
		Locked = 0
	}

	public enum RotationDriveMode
	{
		Slerp = 1
	}
}
