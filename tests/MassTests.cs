/*
 * Tests mass properties: a DeformerSystem summing its parts into the Rigidbody; the
 * MassDistribution formulas for a mesh box, a capsule, sums, transforms and applying to a
 * Rigidbody; and the console log of MassDistributionTest. Near compares vectors within 0.001, and
 * compares the upper 3×3 of matrices to three decimals.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class MassTests
{
	static void Near(Vector3 e, Vector3 a) => Assert.True((e - a).magnitude < 1e-3f, $"{e} != {a}");

	static void Near(Matrix4x4 e, Matrix4x4 a)
	{
		for (int i = 0; i < 9; i++)
		{
			Assert.Equal(e[i / 3, i % 3], a[i / 3, i % 3], 3);
		}
	}

	static Vector3 Diag(Matrix4x4 m) => new Vector3(m.m00, m.m11, m.m22);

	[Fact]
	public void MassProperties()
	{
		World.Load();
		var s = new GameObject("Body");
		s.SetActive(false);
		s.transform.rotation = Quaternion.Euler(0, 90, 0);
		var r = s.AddComponent<DeformerSystem>().GetComponent<Rigidbody>();
		var a = Arena.Box("A", Vector3.one, Vector3.zero, s.transform).AddComponent<Deformer>();
		var b = Arena.Box("B", Vector3.one * 0.5f, new Vector3(2, 0, 0), s.transform).AddComponent<Deformer>();
		b.useMassAsDensity = true;
		b.mass = 3;
		var c = new GameObject("C");
		c.transform.parent = s.transform;
		c.transform.localPosition = Vector3.right;
		c.AddComponent<Connector>().autoConnectRadius = 0.8f;
		s.SetActive(true);
		Player.Frame();
		// B has density 3 over volume 0.125, giving 0.375, so A supplies 2.375 − 0.375 = 2. The
		// centre of mass is then 0.375 × 2 / 2.375 along x. The box terms are 2 × 2/12 = 1/3 and
		// 0.375 × 0.5/12 = 1/64, and the offset adds 2 × 0.375 / 2.375 × 2² = p.
		float i = 1 / 3f + 1 / 64f, p = 3 / 2.375f;
		Assert.Equal(2.375f, r.mass, 4);
		Near(new Vector3(0.75f / 2.375f, 0, 0), r.centerOfMass);
		Near(new Vector3(i, i + p, i + p), r.inertiaTensor);
		var x = r.centerOfMass.x;
		// Denting A's far face toward B keeps the mass, but moves the centre of mass further
		// toward B.
		a.DeformEnergy(s.transform.TransformPoint(new Vector3(-0.5f, 0, 0)), s.transform.right, 200);
		Player.Run(0.1f);
		Assert.Equal(2.375f, r.mass, 4);
		Assert.True(r.centerOfMass.x > x + 0.01f);
	}

	[Fact]
	public void MassDistributionFormulas()
	{
		var m = Arena.BoxMesh(new Vector3(1, 2, 3));
		// A 1×2×3 box at density 2 has volume 6 and mass 12. Its inertia is 12/12 × (2²+3², 1²+3²,
		// 1²+2²) = (13, 10, 5).
		var b = MassDistribution.FromMesh(m.vertices, m.triangles, 2);
		Assert.Equal(6, b.volume, 4);
		Assert.Equal(12, b.mass, 4);
		Near(Vector3.zero, b.centerOfMass);
		Near(Matrix4x4.Scale(new Vector3(13, 10, 5)), b.inertiaTensor);
		var c = MassDistribution.FromCapsule(0, Vector3.up, 0.5f, 3, 2);
		// At density 2 the cylinder part has mass mc = π and the end caps ms = π/3, totalling
		// 4π/3. Their axial terms are mc r²/2 and 0.4 ms r², with r² = 1/4.
		float pi = Mathf.PI, mc = pi, ms = pi / 3;
		Assert.Equal(pi * 2 / 3, c.volume, 4);
		Assert.Equal(pi * 4 / 3, c.mass, 4);
		Near(Vector3.up, c.centerOfMass);
		float t = mc * (1 / 16f + 1 / 3f) + ms * (0.1f + 0.375f + 1);
		Near(new Vector3((mc / 2 + ms * 0.4f) / 4, t, t), Diag(c.inertiaTensor));
		// Two boxes 2 apart along z give mass 24 and a centre at z 1. Each is 1 from that centre,
		// adding 2 × 12 × 1² = 24 to x and y: (26+24, 20+24, 10).
		var sum = MassDistribution.Sum(new[] { b, MassDistribution.Transform(b, Matrix4x4.TRS(Vector3.forward * 2, Quaternion.identity, Vector3.one)) });
		Assert.Equal(24, sum.mass, 4);
		Near(Vector3.forward, sum.centerOfMass);
		Near(Matrix4x4.Scale(new Vector3(50, 44, 10)), sum.inertiaTensor);
		var q = Quaternion.Euler(0, 0, 30);
		b.Transform(Matrix4x4.TRS(new Vector3(1, 2, 3), q, Vector3.one));
		Near(new Vector3(1, 2, 3), b.centerOfMass);
		// Transform moves the centre and rotates the tensor as R·I·Rᵀ. ApplyToRigidbody must give
		// a principal tensor and rotation that rebuild the same matrix.
		Near(Matrix4x4.Rotate(q) * Matrix4x4.Scale(new Vector3(13, 10, 5)) * Matrix4x4.Rotate(Quaternion.Inverse(q)), b.inertiaTensor);
		World.Load();
		var r = new GameObject("R").AddComponent<Rigidbody>();
		r.rotation = Quaternion.Euler(0, 90, 0);
		b.ApplyToRigidbody(r);
		Assert.Equal(12, r.mass);
		Near(new Vector3(1, 2, 3), r.centerOfMass);
		var k = Matrix4x4.Rotate(r.inertiaTensorRotation);
		Near(b.inertiaTensor, k * Matrix4x4.Scale(r.inertiaTensor) * k.transpose);
	}

	[Fact]
	public void MassDistributionTestLogsBeforeAndAfter()
	{
		World.Load();
		var g = new GameObject("T");
		g.SetActive(false);
		g.AddComponent<Rigidbody>();
		g.AddComponent<MassDistributionTest>();
		Arena.Box("A", Vector3.one, Vector3.zero, g.transform);
		Arena.Box("B", Vector3.one, new Vector3(1, 1, 0), g.transform);
		g.SetActive(true);
		var o = Console.Out;
		var w = new StringWriter();
		Console.SetOut(w);
		Player.Frame();
		Console.SetOut(o);
		// The first line holds the Rigidbody's values from both unit boxes. The second holds the
		// values after MassDistributionTest has run its first frame.
		Assert.Equal("RigidBody: mass = 400, com = (0.5, 0.5, 0.0), inertia tensor = (166.7, 166.7, 266.7), inertia tensor rotation = (0.0, 0.0, 0.0, 1.0)\nRigidBody: mass = 200, com = (0.5, 0.5, 0.0), inertia tensor = (33.3, 133.3, 133.3), inertia tensor rotation = (0.0, 0.0, 0.4, 0.9)\n", w.ToString().Replace("\r", ""));
	}
}
