/*
 * Serializable copy of Unity's JointMotor, implicitly converted to it field by field.
 */
using System;
using UnityEngine;

[Serializable]
public struct DeformerJointMotor
{
	public float targetVelocity;

	public float force;

	public bool freeSpin;

	public static implicit operator JointMotor(DeformerJointMotor m)
	{
		return new JointMotor
		{
			targetVelocity = m.targetVelocity,
			force = m.force,
			freeSpin = m.freeSpin
		};
	}
}
