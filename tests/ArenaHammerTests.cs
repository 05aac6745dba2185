/*
 * Checks that ArenaHammer flips the sign of a hinge motor's target velocity, starting at -300, on
 * a kinematic trigger hammer while a dynamic bot box exists.
 */
using UnityEngine;
using Xunit;

public class ArenaHammerTests
{
	[Fact]
	public void ArenaHammer()
	{
		HingeJoint j = null;
		World.Load(() =>
		{
			var h = Arena.Box("Hammer", Vector3.one, Vector3.zero, null);
			h.GetComponent<MeshCollider>().isTrigger = true;
			h.AddComponent<Rigidbody>().isKinematic = true;
			j = h.AddComponent<HingeJoint>();
			j.motor = new JointMotor { targetVelocity = -300 };
			h.AddComponent<ArenaHammer>().joint = j;
			Arena.Box("Bot", Vector3.one, Vector3.zero, null).AddComponent<Rigidbody>();
		});
		float V(float s)
		{
			Player.Run(s);
			return j.motor.targetVelocity;
		}
		// The runs total 0.5, 0.6, 1.5, 1.6, 3.0 and 3.1; each sign change falls within a 0.1 run.
		Assert.Equal(new float[] { -300, 300, 300, -300, -300, 300 }, new[] { V(0.5f), V(0.1f), V(0.9f), V(0.1f), V(1.4f), V(0.1f) });
	}
}
