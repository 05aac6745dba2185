/*
 * Logs the rigidbody's mass, centre of mass and inertia as Unity computes them at density 100. It
 * then rebuilds them from the child mesh colliders' meshes through MassDistribution, applies the
 * result at the same density and logs again so the two can be compared.
 */
using UnityEngine;
using System.Linq;

public class MassDistributionTest : MonoBehaviour {
	// Use this for initialization
	void Start () {
		var rigidbody = GetComponent<Rigidbody>();
		var meshColliders = GetComponentsInChildren<MeshCollider>();
		rigidbody.SetDensity(100);
		Debug.Log($"RigidBody: mass = {rigidbody.mass}, com = {rigidbody.centerOfMass}, inertia tensor = {rigidbody.inertiaTensor}, inertia tensor rotation = {rigidbody.inertiaTensorRotation}");

		var massDistributions = System.Array.ConvertAll(meshColliders, meshCollider => {
			var mesh = meshCollider.sharedMesh;
			var massDistribution = MassDistribution.FromMesh(mesh.vertices, mesh.triangles, 1);
			// Moves each result from its collider's local space through world space into this
			// object's local space.
			massDistribution.Transform(transform.worldToLocalMatrix * meshCollider.transform.localToWorldMatrix);
			return massDistribution;
		});

		var total = MassDistribution.Sum(massDistributions);
		total.SetDensity(100);
		total.ApplyToRigidbody(rigidbody);
		Debug.Log($"RigidBody: mass = {rigidbody.mass}, com = {rigidbody.centerOfMass}, inertia tensor = {rigidbody.inertiaTensor}, inertia tensor rotation = {rigidbody.inertiaTensorRotation}");
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
