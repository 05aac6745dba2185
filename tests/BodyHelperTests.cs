/*
 * Exercises small rigidbody helper components on scenes built with Arena.Box and stepped with
 * Player.Run. The first test caps angular velocity, reads it back in several units and captures
 * Console output to check one collision log line. The second checks that a capsule passes through
 * a box it overlaps when activated but is stopped by a ceiling it only reaches later.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class BodyHelperTests
{
	[Fact]
	public void BodyHelpers()
	{
		World.Load();
		var g = new GameObject("Bot");
		// Components and child boxes are added while the object is inactive; it is activated only
		// after the part and both obstacles exist.
		g.SetActive(false);
		g.AddComponent<RigidbodyMaxAngularVelocity>().maxAngularVelocity = 2;
		var d = g.AddComponent<DebugAngularVelocity>();
		g.AddComponent<CollisionLogger>();
		g.AddComponent<DontCollideWithOverlapping>();
		Arena.Box("Part", Vector3.one * 0.5f, Vector3.zero, g.transform);
		// Stuck overlaps Part (half-size 0.25 each, centres 0.4 apart), and the expected log names
		// only the wall as a collision.
		Arena.Box("Stuck", Vector3.one * 0.5f, new Vector3(0.4f, 0, 0), null);
		Arena.Box("Wall", new Vector3(4, 2, 0.2f), new Vector3(0, 0, 1), null);
		g.SetActive(true);
		var r = g.GetComponent<Rigidbody>();
		r.angularVelocity = new Vector3(0, 10, 0);
		r.velocity = new Vector3(0, 0, 3);
		var o = Console.Out;
		var w = new StringWriter();
		// Output goes to a StringWriter for the run and is restored afterwards, so the
		// CollisionLogger line can be compared as text.
		Console.SetOut(w);
		Player.Run(0.4f);
		Console.SetOut(o);
		Assert.Equal(2, r.angularVelocity.magnitude, 4);
		Assert.Equal(2, d.angularVelocityMagnitude, 4);
		// 2 rad/s is 2 × 57.2958 ≈ 114.59 degrees per second, and 2 / (2π) × 60 ≈ 19.10 rpm.
		Assert.Equal(114.5916f, d.degreesPerSecond, 3);
		Assert.Equal(19.09859f, d.rpm, 4);
		Assert.Equal(new Vector3(0, 2, 0), d.angularVelocity);
		Assert.Equal("Bot: Wall (UnityEngine.MeshCollider), (0.0, 0.0, -3.0), (0.0, 0.0, 3.0), (0.0, 0.0, -3.0)\n", w.ToString().Replace("\r", ""));
	}

	[Fact]
	public void CapsuleIgnoresOnlyWhatOverlapsIt()
	{
		World.Load();
		var g = new GameObject("Capsule");
		g.SetActive(false);
		var k = g.AddComponent<CapsuleCollider>();
		k.direction = 1;
		k.radius = 0.25f;
		k.height = 1;
		g.AddComponent<DontCollideWithOverlapping>();
		var r = g.AddComponent<Rigidbody>();
		Arena.Box("Stuck", Vector3.one * 0.2f, new Vector3(0, 0.45f, 0), null);
		// The capsule's top is at 0.5 and Stuck spans 0.35 to 0.55, so they overlap at start. The
		// Ceiling's underside at 0.61 is clear until the capsule rises.
		Arena.Box("Ceiling", new Vector3(2, 0.2f, 2), new Vector3(0, 0.71f, 0), null);
		g.SetActive(true);
		r.velocity = Vector3.up;
		Player.Run(0.05f);
		// After 0.05 s the capsule is still rising at full speed through Stuck; by 0.25 s the
		// ceiling has stopped it.
		Assert.Equal(1, r.velocity.y, 4);
		Player.Run(0.2f);
		Assert.Equal(0, r.velocity.y, 4);
	}
}
