/*
 * Serializable copy of Unity's JointSpring, implicitly converted to it field by field.
 */
using System;
using UnityEngine;

[Serializable]
public struct DeformerJointSpring
{
	public float spring;

	public float damper;

	public float targetPosition;

	public static implicit operator JointSpring(DeformerJointSpring s)
	{
		return new JointSpring
		{
			spring = s.spring,
			damper = s.damper,
			targetPosition = s.targetPosition
		};
	}
}
