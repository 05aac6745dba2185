/*
 * Tests ImpactCrunch on a 10 kg box with two child units of mass 2 and 3, which hits a 10 kg wall
 * body 0.29 ahead. Crunch builds the scene inside World.Load, runs one frame and returns the
 * units.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ImpactCrunchTests
{
	static Rigidbody b, w;

	static ImpactCrunchUnit[] Crunch(float v)
	{
		World.Load(() =>
		{
			var g = Arena.Box("Crunch", new Vector3(1, 0.4f, 0.4f), Vector3.zero, null);
			b = g.AddComponent<Rigidbody>();
			b.mass = 10;
			b.velocity = new Vector3(0, 0, v);
			g.AddComponent<ImpactCrunch>();
			for (int i = 0; i < 2; i++)
			{
				var u = new GameObject("Unit");
				u.transform.parent = g.transform;
				u.transform.localPosition = new Vector3(i - 0.5f, 0, 0);
				u.AddComponent<ImpactCrunchUnit>().mass = i + 2;
			}
			w = Arena.Box("Wall", new Vector3(4, 2, 0.2f), new Vector3(0, 0, 0.29f), null).AddComponent<Rigidbody>();
			w.mass = 10;
		});
		Player.Frame();
		return b.GetComponentsInChildren<ImpactCrunchUnit>();
	}

	[Fact]
	public void ImpactCrunch()
	{
		var u = Crunch(4);
		// At 4 m/s the hit makes the box kinematic, and the motion passes to per-unit bodies. Unit
		// masses scale by 10 / (2 + 3) to 4 and 6. The wall reaches 2.5 m/s and unit 1 moves at
		// 1.5 m/s.
		Assert.True(b.isKinematic);
		Assert.Equal(2.5f, w.velocity.z, 3);
		Assert.Equal(4, u[0].body.mass, 3);
		Assert.Equal(6, u[1].body.mass, 3);
		Assert.Equal(1.5f, u[1].body.velocity.z, 3);
		var p = u.Sum(x => x.body.mass * x.body.velocity.z);
		Player.Frame();
		Assert.False(b.isKinematic);
		Assert.False(u[0].body);
		// On the next frame the box is dynamic again, unit 0's body is gone, and the box's
		// velocity is the units' summed momentum divided by its mass.
		Assert.Equal(p / b.mass, b.velocity.z, 3);
	}

	[Fact]
	public void SoftHitsDoNotButKeysDo()
	{
		// A 1 m/s hit does not crunch. Pressing D over two frames crunches anyway and gives the
		// unit one Rigidbody, and R restores the box and removes that Rigidbody.
		var u = Crunch(1)[0];
		Assert.False(b.isKinematic);
		Input.PressKey(KeyCode.D);
		Player.Frame();
		Input.PressKey(KeyCode.D);
		Player.Frame();
		Assert.True(b.isKinematic);
		Assert.Single(u.GetComponents<Rigidbody>());
		Input.PressKey(KeyCode.R);
		Player.Frame();
		Assert.False(b.isKinematic);
		Assert.Empty(u.GetComponents<Rigidbody>());
	}
}
