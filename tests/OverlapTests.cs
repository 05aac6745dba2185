/*
 * Tests DeformOnOverlap on two overlapping 0.5 m box Deformers in one system with a connector,
 * where a dent on A pushes it into B. Without IgnoreAlreadyOverlappingDeformers, B deforms until
 * the overlap is nearly gone. With it, the pair that overlapped at start is recorded as ignored.
 * The last test covers the unordered collider-pair set and how it drops destroyed colliders.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class OverlapTests
{
	static Deformer[] Pair(bool ignore)
	{
		World.Load();
		var s = new GameObject("Body");
		s.SetActive(false);
		s.AddComponent<DeformOnOverlap>();
		if (ignore)
		{
			s.AddComponent<IgnoreAlreadyOverlappingDeformers>();
		}
		var a = Arena.Box("A", Vector3.one * 0.5f, Vector3.zero, s.transform).AddComponent<Deformer>();
		// B's centre at x 0.4 puts it 0.1 into A at start.
		var b = Arena.Box("B", Vector3.one * 0.5f, new Vector3(0.4f, 0, 0), s.transform).AddComponent<Deformer>();
		var c = new GameObject("C");
		c.transform.parent = s.transform;
		c.transform.localPosition = new Vector3(0.2f, 2, 0);
		c.AddComponent<Connector>().autoConnectRadius = 2;
		s.SetActive(true);
		Player.Frame();
		// 20 energy at A's left face, pushing right.
		a.DeformEnergy(new Vector3(-0.25f, 0, 0), Vector3.right, 20);
		Player.Run(0.2f);
		return new[] { a, b };
	}

	static float[] X(Deformer d) => d.GetComponent<MeshCollider>().sharedMesh.vertices.Select(v => d.transform.TransformPoint(v).x).ToArray();

	[Fact]
	public void OverlapDeformation()
	{
		var d = Pair(false);
		Assert.True(d[1].totalDeformation > 0.02f);
		Assert.True(X(d[1]).Min() > 0.17f);
		// B's left face moves from 0.15 to past 0.17, and A's right face ends within 0.04 of it.
		Assert.True(X(d[0]).Max() - X(d[1]).Min() < 0.04f);
	}

	[Fact]
	public void PairsOverlappingAtStartAreSkipped()
	{
		var d = Pair(true);
		Assert.Equal(0, d[1].totalDeformation);
		Assert.True(DeformOnOverlap.GetIgnoreOverlap(d[1].colliders[0], d[0].colliders[0]));
	}

	[Fact]
	public void IgnoredPairsOfGoneCollidersAreDropped()
	{
		World.Load();
		Collider C(int i) => Arena.Box("C" + i, Vector3.one, Vector3.zero, null).GetComponent<MeshCollider>();
		Collider a = C(0), b = C(1), gone = C(2), c = null;
		// UnorderedPair equality and hash code ignore argument order.
		Assert.Equal(UnorderedPair.Create(a, b), UnorderedPair.Create(b, a));
		Assert.Equal(UnorderedPair.Create(a, b).GetHashCode(), UnorderedPair.Create(b, a).GetHashCode());
		Assert.NotEqual(UnorderedPair.Create(a, b), UnorderedPair.Create(a, gone));
		DeformOnOverlap.IgnoreOverlap(a, b);
		DeformOnOverlap.IgnoreOverlap(gone, a);
		// Passing false removes the pair, whichever order the colliders are given in.
		DeformOnOverlap.IgnoreOverlap(b, a, false);
		Assert.False(DeformOnOverlap.GetIgnoreOverlap(a, b));
		Object.DestroyImmediate(gone.gameObject);
		// The destroyed collider's pair stays at first. The loop keeps adding new pairs, at most
		// 197, and stops as soon as that pair has been dropped.
		Assert.True(DeformOnOverlap.GetIgnoreOverlap(a, gone));
		for (int i = 3; DeformOnOverlap.GetIgnoreOverlap(a, gone) && i < 200; i++)
		{
			DeformOnOverlap.IgnoreOverlap(a, c = C(i));
		}
		Assert.False(DeformOnOverlap.GetIgnoreOverlap(a, gone));
		Assert.True(DeformOnOverlap.GetIgnoreOverlap(c, a));
	}
}
