/*
 * Builds a row of three box Deformers under one DeformerSystem with two Connectors. It checks
 * which deformers each connector joins, and how the system splits when a connector breaks or a
 * deformer is destroyed. Build fills each connector's non-public _deformers list by reflection
 * before activation. The static fields d and c hold the parts for the test that follows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ConnectorTests
{
	static Deformer[] d;
	static Connector[] c;

	static void Build()
	{
		World.Load();
		var s = new GameObject("Body");
		s.SetActive(false);
		s.AddComponent<DeformerSystem>();
		// Boxes of size 0.5 at x = 0, 0.5 and 1 touch face to face.
		d = new[] { 0, 0.5f, 1 }.Select(x => Arena.Box("P" + x, Vector3.one * 0.5f, new Vector3(x, 0, 0), s.transform).AddComponent<Deformer>()).ToArray();
		// Connector 0 sits at x 0.25, between the first two boxes. Connector 1 sits one unit up,
		// above the gap between the last two.
		c = new[] { new Vector3(0.25f, 0, 0), new Vector3(0.75f, 1, 0) }.Select(p =>
		{
			var g = new GameObject("C");
			g.transform.parent = s.transform;
			g.transform.localPosition = p;
			return g.AddComponent<Connector>();
		}).ToArray();
		var f = typeof(Connector).GetField("_deformers", BindingFlags.NonPublic | BindingFlags.Instance);
		((List<Deformer>)f.GetValue(c[0])).Add(d[0]);
		((List<Deformer>)f.GetValue(c[1])).AddRange(d.Skip(1));
		s.SetActive(true);
		Player.Frame();
	}

	static IEnumerable<Deformer> Joined(Connector k) => k.connections.Select(x => x.deformer);

	[Fact]
	public void ConnectorsAndBreakingApart()
	{
		Build();
		var s = d[0].system;
		// Connector 0 also joins d[1], though only d[0] was listed for it. Connector 1 keeps
		// exactly the two it was given.
		Assert.Equal(d.Take(2), Joined(c[0]));
		Assert.Equal(d.Skip(1), Joined(c[1]));
		Assert.Equal(d, s.deformers);
		// 100 energy applied through d[1] at the connector shows up as deformation of d[0]. It
		// pushes the connector past x 0.28 without breaking it. The next 600, in the opposite
		// direction, destroys the connector.
		d[1].DeformEnergy(c[0].transform.position, Vector3.right, 100);
		Player.Frame();
		Assert.True(d[0].totalDeformation > 0.04f);
		Assert.True(c[0] && c[0].transform.position.x > 0.28f);
		d[0].DeformEnergy(c[0].transform.position, -Vector3.right, 600);
		Player.Run(0.1f);
		Assert.False(c[0]);
		// After the break, d[0] keeps the original system alone. d[1], d[2] and connector 1 move
		// to a new system that has its own Rigidbody.
		Assert.Same(s, d[0].system);
		Assert.Equal(new[] { d[0] }, s.deformers);
		Assert.NotSame(s, d[1].system);
		Assert.Same(d[1].system, d[2].system);
		Assert.Same(d[1].system, c[1].system);
		Assert.Equal(d.Skip(1), Joined(c[1]));
		Assert.NotSame(s.body, d[1].system.body);
		Assert.Same(d[1].system.body, d[2].GetComponentInParent<Rigidbody>());
	}

	[Fact]
	public void DestroyedDeformerLeavesItsConnectorsAndSystem()
	{
		Build();
		var s = d[0].system;
		// Destroying the middle part removes it from both connectors, and d[0] and d[2] end up in
		// separate systems.
		Object.Destroy(d[1]);
		Player.Run(0.1f);
		Assert.Equal(new[] { d[0] }, Joined(c[0]));
		Assert.Equal(new[] { d[2] }, Joined(c[1]));
		Assert.Equal(new[] { d[0] }, s.deformers);
		Assert.NotSame(s, d[2].system);
	}
}
