/*
 * Tests DeformerHingeJoint. It creates a HingeJoint on its own system's object, linked to the
 * system body of the connected Deformer. Hinge places two unit boxes in separate systems 1.1 apart
 * and anchors the joint at the middle of the gap. It also sets motor, spring and limits, which the
 * tests expect copied onto the joint.
 */
using UnityEngine;
using Xunit;

public class HingeJointTests
{
	static DeformerHingeJoint Hinge(out Deformer b)
	{
		World.Load();
		var sa = new GameObject("A");
		var sb = new GameObject("B");
		sa.SetActive(false);
		sb.SetActive(false);
		sa.AddComponent<DeformerSystem>();
		sb.AddComponent<DeformerSystem>();
		sb.transform.position = new Vector3(1.1f, 0, 0);
		b = Arena.Box("b", Vector3.one, Vector3.zero, sb.transform).AddComponent<Deformer>();
		var h = Arena.Box("a", Vector3.one, Vector3.zero, sa.transform).AddComponent<DeformerHingeJoint>();
		h.connectedDeformer = b;
		h.anchor = new Vector3(0.55f, 0, 0);
		h.axis = Vector3.right;
		h.useMotor = h.useSpring = h.useLimits = true;
		h.motor = new DeformerJointMotor { targetVelocity = 100, force = 5 };
		h.spring = new DeformerJointSpring { spring = 3 };
		h.limits = new DeformerJointLimits { min = -45, max = 45 };
		sa.SetActive(true);
		sb.SetActive(true);
		Player.Frame();
		return h;
	}

	[Fact]
	public void HingeJoints()
	{
		var h = Hinge(out var b);
		var j = h.joint;
		Assert.Same(j, h.system.GetComponent<HingeJoint>());
		Assert.Same(b.system.body, j.connectedBody);
		Assert.True(j.useMotor && j.useSpring && j.useLimits);
		Assert.Equal(100, j.motor.targetVelocity);
		Assert.Equal(5, j.motor.force);
		Assert.Equal(3, j.spring.spring);
		Assert.Equal(45, j.limits.max);
		Assert.Equal(1, j.axis.x, 4);
		// Anchor 0.55 on A becomes −0.55 from B's origin at x 1.1.
		Assert.Equal(-0.55f, j.connectedAnchor.x, 4);
		var d = h.deformer;
		var p = d.transform.TransformPoint(h.anchor);
		d.DeformEnergy(p, -Vector3.right, 100);
		Player.Frame();
		// A dent at the anchor moves the joint anchor in to 0.45. A stronger dent destroys both
		// the component and its HingeJoint.
		Assert.Equal(0.45f, j.anchor.x, 3);
		d.DeformEnergy(p, -Vector3.right, 500);
		Player.Run(0.04f);
		Assert.False(h);
		Assert.False(j);
	}

	[Fact]
	public void RebuiltOnSystemChangeKeepingTheAngle()
	{
		var h = Hinge(out var b);
		var j = h.joint;
		// A is turned 30° about x, then B moves to a new system. The joint is rebuilt against the
		// new body, keeping the current angle: limits of −45 to 45 become −75 to 15, and the motor
		// settings carry over.
		h.system.transform.rotation = Quaternion.Euler(30, 0, 0);
		var s = new GameObject("C").AddComponent<DeformerSystem>();
		b.SetSystem(s);
		Assert.NotSame(j, h.joint);
		Assert.Same(s.body, h.joint.connectedBody);
		Assert.Equal(-75, h.joint.limits.min, 3);
		Assert.Equal(15, h.joint.limits.max, 3);
		Assert.Equal(100, h.joint.motor.targetVelocity);
		// With both parts in one system, after one frame neither the old joint nor a rebuilt one
		// exists.
		b.SetSystem(h.system);
		Player.Frame();
		Assert.False(j);
		Assert.False(h.joint);
	}
}
