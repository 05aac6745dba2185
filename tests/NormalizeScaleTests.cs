/*
 * Checks that NormalizeScale bakes scale into the mesh, the MeshCollider, a capsule collider and
 * child transforms. Lossy scale ends at 1 while world shapes and positions are kept, and
 * afterwards no NormalizeScale remains on the object or its descendants.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class NormalizeScaleTests
{
	static Vector3 Max(Component c) => c.GetComponent<MeshFilter>().mesh.vertices.Aggregate(Vector3.Max);

	[Fact]
	public void NormalizeScale()
	{
		World.Load();
		var p = Arena.Box("P", Vector3.one, Vector3.zero, null);
		p.SetActive(false);
		// Parent scale (2, 1, 4) turns the unit box's half extents into (1, 0.5, 2).
		p.transform.localScale = new Vector3(2, 1, 4);
		var k = p.AddComponent<CapsuleCollider>();
		k.direction = 2;
		k.radius = 0.5f;
		k.height = 2;
		k.center = Vector3.forward;
		p.AddComponent<NormalizeScale>();
		var m = p.GetComponent<MeshFilter>().sharedMesh;
		// The child sits at local (1, 1, 1) with scale (1, 2, 1), turned 90° about y. It must keep
		// world position (2, 1, 4) and its world rotation.
		var c = Arena.Box("C", Vector3.one, Vector3.one, p.transform).transform;
		c.localScale = new Vector3(1, 2, 1);
		c.localRotation = Quaternion.Euler(0, 90, 0);
		c.gameObject.AddComponent<NormalizeScale>();
		p.SetActive(true);
		Player.Frame();
		World.Near(Vector3.one, p.transform.lossyScale);
		World.Near(Vector3.one, c.lossyScale);
		World.Near(new Vector3(1, 0.5f, 2), p.GetComponent<MeshCollider>().sharedMesh.vertices.Aggregate(Vector3.Max));
		World.Near(new Vector3(1, 0.5f, 2), Max(p.transform));
		World.Near(new Vector3(2, 1, 1), Max(c));
		// The original shared mesh keeps half extents 0.5, so the baked meshes are separate ones.
		World.Near(Vector3.one / 2, m.vertices.Aggregate(Vector3.Max));
		World.Near(new Vector3(2, 1, 4), c.position);
		Assert.True(Quaternion.Angle(c.rotation, Quaternion.Euler(0, 90, 0)) < 0.01f);
		// The capsule radius scales 0.5 × 2 = 1, and its centre z scales 1 × 4 = 4.
		Assert.Equal(1, k.radius, 4);
		Assert.Equal(6, k.height, 4);
		World.Near(new Vector3(0, 0, 4), k.center);
		Assert.Empty(p.transform.GetComponentsInChildren<NormalizeScale>());
	}
}
