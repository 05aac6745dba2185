/*
 * Drives a 0.5 m box Deformer into a fixed wall. Fast impacts must dent the collider mesh and
 * render mesh alike, while slow contact leaves them untouched. A third test dents a part of a
 * rotated system and checks that the body's world centre of mass stays put. DriveIntoWall builds
 * the system inactive, runs one frame before setting the velocity, then runs 1.5 s.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class DeformOnCollideTests
{
	static Deformer DriveIntoWall(float speed)
	{
		World.Load();
		// The wall's face is at z 0.9, which is 0.65 ahead of the box's front face at 0.25.
		Arena.Box("Wall", new Vector3(4, 2, 0.2f), new Vector3(0, 0, 1), null);
		var system = new GameObject("Body");
		system.SetActive(false);
		system.AddComponent<DeformOnCollide>();
		system.AddComponent<DeformerSystem>();
		var deformer = Arena.Box("Part", Vector3.one * 0.5f, Vector3.zero, system.transform).AddComponent<Deformer>();
		system.SetActive(true);
		Player.Frame();
		system.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, speed);
		Player.Run(1.5f);
		return deformer;
	}

	[Fact]
	public void DeformOnImpact()
	{
		var deformer = DriveIntoWall(3);
		Assert.True(deformer.totalDeformation > 0.01f);
		Assert.True(deformer.totalEnergyApplied > 10);
		var front = deformer.GetComponent<MeshCollider>().sharedMesh.vertices.Max(v => v.z);
		// The front face must move back at least 0.01 from 0.25, and the MeshFilter mesh must end
		// where the collider mesh does.
		Assert.True(front < 0.25f - 0.01f);
		Assert.Equal(deformer.GetComponent<MeshFilter>().mesh.vertices.Max(v => v.z), front, 4);
	}

	[Fact]
	public void SlowTouchLeavesTheBodyUnchanged()
	{
		var deformer = DriveIntoWall(0.5f);
		// At 0.5 m/s no deformation occurs, and the front face stays at 0.25.
		Assert.Equal(0, deformer.totalDeformation);
		Assert.Equal(0.25f, deformer.GetComponent<MeshCollider>().sharedMesh.vertices.Max(v => v.z), 4);
	}

	[Fact]
	public void DentOnATurnedSystemKeepsItsWorldCenterOfMass()
	{
		World.Load();
		var system = new GameObject("Body");
		system.SetActive(false);
		system.AddComponent<DeformerSystem>();
		var deformer = Arena.Box("Part", Vector3.one * 0.5f, new Vector3(0.5f, 0, 0), system.transform).AddComponent<Deformer>();
		// The part sits at local x 0.5 under a system turned 90° about y, so local and world axes
		// differ.
		system.transform.rotation = Quaternion.Euler(0, 90, 0);
		system.SetActive(true);
		Player.Frame();
		var body = system.GetComponent<Rigidbody>();
		var before = body.worldCenterOfMass;
		// Denting a front corner moves the part's own centre of mass more than 0.005 from its
		// origin. Yet after two frames the body's world centre of mass must be where it was.
		Assert.True(deformer.DeformMagnitude(deformer.transform.TransformPoint(new Vector3(0.25f, 0, 0.25f)), -deformer.transform.forward, 0.1f));
		Player.Frame();
		Player.Frame();
		Assert.True(deformer.massDistribution.centerOfMass.magnitude > 0.005f);
		World.Near(before, body.worldCenterOfMass);
	}
}
