/*
 * Wraps a HingeJoint that may be destroyed and recreated. Its settings live in serialized fields,
 * each setter also pushes its value to the live joint, and SetupJoint reapplies them all to a new
 * joint.
 */
using UnityEngine;

public class DeformerHingeJoint : DeformerJoint<HingeJoint>
{
	[SerializeField]
	private Vector3 _axis;

	[SerializeField]
	private bool _useSpring;

	[SerializeField]
	private DeformerJointSpring _spring;

	[SerializeField]
	private bool _useMotor;

	[SerializeField]
	private DeformerJointMotor _motor;

	[SerializeField]
	private bool _useLimits;

	[SerializeField]
	private DeformerJointLimits _limits;

	/// <summary>
	/// Sum of the hinge angles at which earlier joints were torn down, subtracted from the limits
	/// so they keep their meaning across rebuilds.
	/// </summary>
	private float angleOffset;

	public Vector3 axis
	{
		get
		{
			return _axis;
		}
		set
		{
			_axis = value;
			if ((bool)joint)
			{
				// _axis is stored in this object's space and converted into the joint's transform
				// space.
				joint.axis = joint.transform.InverseTransformDirection(base.transform.TransformDirection(axis));
			}
		}
	}

	public bool useSpring
	{
		get
		{
			return _useSpring;
		}
		set
		{
			_useSpring = value;
			if ((bool)joint)
			{
				joint.useSpring = value;
			}
		}
	}

	public DeformerJointSpring spring
	{
		get
		{
			return _spring;
		}
		set
		{
			_spring = value;
			if ((bool)joint)
			{
				joint.spring = value;
			}
		}
	}

	public bool useMotor
	{
		get
		{
			return _useMotor;
		}
		set
		{
			_useMotor = value;
			if ((bool)joint)
			{
				joint.useMotor = value;
			}
		}
	}

	public DeformerJointMotor motor
	{
		get
		{
			return _motor;
		}
		set
		{
			_motor = value;
			if ((bool)joint)
			{
				joint.motor = value;
			}
		}
	}

	public bool useLimits
	{
		get
		{
			return _useLimits;
		}
		set
		{
			_useLimits = value;
			if ((bool)joint)
			{
				joint.useLimits = value;
			}
		}
	}

	public DeformerJointLimits limits
	{
		get
		{
			return _limits;
		}
		set
		{
			_limits = value;
			if ((bool)joint)
			{
				// Only the local copy is shifted, so _limits keeps the unshifted angles: limits of
				// -30 to 30 with an offset of 10 become -40 to 20 on the joint.
				value.min -= angleOffset;
				value.max -= angleOffset;
				joint.limits = value;
			}
		}
	}

	public DeformerHingeJoint()
	{
		_limits.bounceMinVelocity = 0.2f;
	}

	protected override void TearDownJoint()
	{
		angleOffset += joint.angle;
	}

	protected override void SetupJoint()
	{
		axis = _axis;
		useSpring = _useSpring;
		spring = _spring;
		useMotor = _useMotor;
		motor = _motor;
		useLimits = _useLimits;
		limits = _limits;
	}
}
