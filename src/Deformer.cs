/*
 * Deforms a body made of the mesh filters, mesh colliders and capsule colliders found under this
 * object. DeformEnergy moves working vertex copies, capsule shapes, registered position lists,
 * trackers and listed child transforms through one smooth falloff field, then marks meshes and
 * colliders dirty. UpdateMeshFilters writes visual vertices back in late update.
 * DeformerFixedUpdate rewrites collider meshes, recalculates mass distribution, shifts the
 * system's body to offset the center-of-mass change, and sets awake to whether a deformation
 * happened since its last call. Connector and DeformerJoint use PositionTrackers to follow points
 * on the body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[SelectionBase]
public class Deformer : DeformerBase
{
	/// <summary>
	/// A caller-owned list of points that each deformation edits in place; transform gives the
	/// space the points are stored in, and a null list is replaced with an empty one.
	/// </summary>
	public class PositionListTracker
	{
		public List<Vector3> positions;

		public Transform transform;

		public PositionListTracker(List<Vector3> positions = null, Transform transform = null)
		{
			if (positions == null)
			{
				positions = new List<Vector3>();
			}
			this.positions = positions;
			this.transform = transform;
		}
	}

	/// <summary>
	/// One point in this deformer's local space; deformationSum adds up the world distance it has
	/// moved, and delta measures from lastPosition, which the caller resets.
	/// </summary>
	public class PositionTracker
	{
		public float deformationSum;

		public Vector3 lastPosition;

		public Vector3 position;

		public Vector3 delta => position - lastPosition;

		public PositionTracker(Vector3 position)
		{
			this.position = position;
			lastPosition = position;
			deformationSum = 0f;
		}
	}

	public float deformationSize = 0.5f;

	/// <summary>
	/// Each deformation widens the falloff by a twelfth of totalDeformation: after 1.2 units in
	/// total, a default size of 0.5 becomes 0.6.
	/// </summary>
	private float deformationSizeIncreaseFactor = 1f / 12f;

	/// <summary>
	/// Serves both as the smallest magnitude DeformEnergy acts on and as the vertex movement that
	/// makes a collider mesh worth rewriting.
	/// </summary>
	public float deformationThreshhold = 0.01f;

	public float maxInstantDeformation = 1f;

	/// <summary>
	/// When set, the next mass calculation treats mass as a density, writes the resulting total
	/// back into mass and clears this flag.
	/// </summary>
	public bool useMassAsDensity;

	public float mass = 2f;

	public Transform[] childrenToTranslate;

	[NonSerialized]
	public MassDistribution massDistribution;

	[ReadOnly]
	public float totalEnergyApplied;

	[ReadOnly]
	public float totalDeformation;

	private MeshFilter[] meshFilters;

	[NonSerialized]
	public Collider[] colliders;

	[NonSerialized]
	public MeshCollider[] meshColliders;

	[NonSerialized]
	public CapsuleCollider[] capsuleColliders;

	private Vector3[][] meshFilterVertices;

	private Vector3[][] meshColliderVertices;

	private bool meshFiltersDirty;

	private bool collidersDirty;

	private bool deformedThisFixedUpdate;

	[NonSerialized]
	public bool awake;

	[NonSerialized]
	public List<Connector> connections = new List<Connector>();

	[NonSerialized]
	public bool visited = true;

	/// <summary>
	/// Static scratch lists shared by every Deformer and cleared or overwritten on each use.
	/// </summary>
	private static List<Vector3> colliderVertexBuffer = new List<Vector3>();

	private static List<MassDistribution> massDistributionsBuffer = new List<MassDistribution>();

	private List<PositionListTracker> positionListTrackers = new List<PositionListTracker>();

	private List<PositionTracker> positionTrackers = new List<PositionTracker>();

	public DeformerSystem system { get; private set; }

	public event Action systemChanged;

	public void SetSystem(DeformerSystem value, bool alreadyParented = false)
	{
		if (system == value)
		{
			return;
		}
		if ((bool)system)
		{
			system.OnDeformerRemoved(this);
		}
		system = value;
		if ((bool)system)
		{
			if (!alreadyParented && !base.transform.IsChildOf(system.transform))
			{
				base.transform.parent = system.transform;
			}
			system.OnDeformerAdded(this);
		}
		if (this.systemChanged != null)
		{
			this.systemChanged();
		}
	}

	private void Awake()
	{
		meshFilters = GetComponentsInChildren<MeshFilter>();
		meshColliders = GetComponentsInChildren<MeshCollider>();
		capsuleColliders = GetComponentsInChildren<CapsuleCollider>();
		colliders = meshColliders.Concat<Collider>(capsuleColliders).ToArray();
	}

	private void Start()
	{
		// Mesh.vertices returns copies, so these arrays are the working vertices; MeshFilter.mesh
		// gives each filter its own mesh instance.
		meshFilterVertices = Array.ConvertAll(meshFilters, (MeshFilter m) => m.mesh.vertices);
		foreach (MeshCollider meshCollider in meshColliders)
		{
			// Each collider gets its own mesh copy, so editing it leaves the shared asset
			// untouched.
			meshCollider.sharedMesh = UnityEngine.Object.Instantiate(meshCollider.sharedMesh);
		}
		meshColliderVertices = Array.ConvertAll(meshColliders, (MeshCollider c) => c.sharedMesh.vertices);
		CalculateMassDistribution();
		if (!system)
		{
			SetSystem(GetComponentInParent<DeformerSystem>(), alreadyParented: true);
		}
		Singleton<Updater>.Instance.OnLateFixedUpdate.Add(-80, DeformerFixedUpdate);
		Singleton<Updater>.Instance.OnLateUpdate.Add(UpdateMeshFilters);
	}

	private void OnDestroy()
	{
		if ((bool)Singleton<Updater>.Instance)
		{
			Singleton<Updater>.Instance.OnLateFixedUpdate.Remove(DeformerFixedUpdate);
			Singleton<Updater>.Instance.OnLateUpdate.Remove(UpdateMeshFilters);
		}
		while (connections.Count > 0)
		{
			connections[connections.Count - 1].Detach(this);
		}
		SetSystem(null);
	}

	private void UpdateMeshFilters()
	{
		if (meshFiltersDirty)
		{
			for (int i = 0; i < meshFilters.Length; i++)
			{
				Mesh mesh = meshFilters[i].mesh;
				mesh.vertices = meshFilterVertices[i];
				mesh.RecalculateNormals();
				mesh.RecalculateBounds();
			}
			meshFiltersDirty = false;
		}
	}

	public void DeformerFixedUpdate()
	{
		UpdateColliders();
		// awake becomes true only if DeformEnergy ran since the previous call; DeformEnergy also
		// sets it at once.
		awake = deformedThisFixedUpdate;
		deformedThisFixedUpdate = false;
	}

	public void UpdateColliders()
	{
		if (collidersDirty)
		{
			for (int i = 0; i < meshColliderVertices.Length; i++)
			{
				Mesh sharedMesh = meshColliders[i].sharedMesh;
				if (ColliderNeedsUpdating(sharedMesh, meshColliderVertices[i]))
				{
					sharedMesh.vertices = meshColliderVertices[i];
					sharedMesh.RecalculateBounds();
					// Assigning sharedMesh again makes the collider pick up the edited vertices.
					meshColliders[i].sharedMesh = sharedMesh;
				}
			}
			Vector3 centerOfMass = massDistribution.centerOfMass;
			CalculateMassDistribution();
			if ((bool)system)
			{
				// Runs whenever colliders are dirty, even if no mesh was rewritten. The body moves
				// against this deformer's center-of-mass shift, scaled by its share of the mass: a
				// shift of 0.1 with mass 2 on a body of 10 moves the body 0.02 the other way.
				system.body.position -= base.transform.TransformVector(massDistribution.centerOfMass - centerOfMass) * massDistribution.mass / system.body.mass;
			}
			collidersDirty = false;
		}
	}

	public bool ColliderNeedsUpdating(Mesh colliderMesh, Vector3[] updatedVertices)
	{
		colliderMesh.GetVertices(colliderVertexBuffer);
		for (int i = 0; i < colliderVertexBuffer.Count; i++)
		{
			// Compares squared lengths, so a threshold of 0.01 becomes a limit of 0.0001.
			// updatedVertices must be at least as long as the mesh's vertex list.
			if ((colliderVertexBuffer[i] - updatedVertices[i]).sqrMagnitude > deformationThreshhold * deformationThreshhold)
			{
				return true;
			}
		}
		return false;
	}

	private void CalculateMassDistribution()
	{
		massDistributionsBuffer.Clear();
		foreach (MeshCollider meshCollider in meshColliders)
		{
			Mesh sharedMesh = meshCollider.sharedMesh;
			// Each collider is measured at unit density, moved into this object's local space and
			// summed; the total is then scaled to a density or a fixed mass.
			MassDistribution meshMassDistribution = MassDistribution.FromMesh(sharedMesh.vertices, sharedMesh.triangles, 1f);
			meshMassDistribution.Transform(base.transform.worldToLocalMatrix * meshCollider.transform.localToWorldMatrix);
			massDistributionsBuffer.Add(meshMassDistribution);
		}
		foreach (CapsuleCollider capsuleCollider in capsuleColliders)
		{
			MassDistribution capsuleMassDistribution = MassDistribution.FromCapsule(capsuleCollider.direction, capsuleCollider.center, capsuleCollider.radius, capsuleCollider.height, 1f);
			capsuleMassDistribution.Transform(base.transform.worldToLocalMatrix * capsuleCollider.transform.localToWorldMatrix);
			massDistributionsBuffer.Add(capsuleMassDistribution);
		}
		massDistribution = MassDistribution.Sum(massDistributionsBuffer);
		if (useMassAsDensity)
		{
			massDistribution.SetDensity(mass);
			mass = massDistribution.mass;
			useMassAsDensity = false;
		}
		else
		{
			massDistribution.mass = mass;
		}
		if ((bool)system)
		{
			system.massDistributionDirty = true;
		}
	}

	public PositionListTracker RegisterTrackedPositions(List<Vector3> positionList, Transform referenceSpace = null)
	{
		PositionListTracker positionListTracker = new PositionListTracker(positionList, (!referenceSpace) ? base.transform : referenceSpace);
		positionListTrackers.Add(positionListTracker);
		return positionListTracker;
	}

	public void UnregisterTrackedPositions(PositionListTracker tracker)
	{
		positionListTrackers.Remove(tracker);
	}

	public void UnregisterTrackedPositions(List<Vector3> positionList)
	{
		// The list is matched by reference and must already be registered.
		positionListTrackers.RemoveAt(positionListTrackers.FindIndex((PositionListTracker x) => x.positions == positionList));
	}

	public PositionTracker GetTrackedPosition(Vector3 position)
	{
		PositionTracker positionTracker = new PositionTracker(position);
		positionTrackers.Add(positionTracker);
		return positionTracker;
	}

	public void ReleaseTrackedPosition(PositionTracker tracker)
	{
		positionTrackers.Remove(tracker);
	}

	public bool DeformMagnitude(Vector3 origin, Vector3 direction, float magnitude, float size = -1f)
	{
		// DeformEnergy divides by hardness again, so the displacement equals magnitude; only
		// totalEnergyApplied reflects hardness.
		float energy = magnitude * hardness;
		return DeformEnergy(origin, direction, energy, size);
	}

	public bool DeformEnergy(Vector3 origin, Vector3 direction, float energy, float size = -1f)
	{
		float magnitude = energy / hardness;
		if (magnitude < deformationThreshhold)
		{
			return false;
		}
		totalEnergyApplied += energy;
		totalDeformation += magnitude;
		if (size < 0f)
		{
			size = deformationSize;
		}
		size += totalDeformation * deformationSizeIncreaseFactor;
		for (int i = 0; i < meshFilters.Length; i++)
		{
			Transform meshFilterTransform = meshFilters[i].transform;
			Vector3[] vertices = meshFilterVertices[i];
			for (int j = 0; j < vertices.Length; j++)
			{
				// Each point is deformed in world space and stored back in its own local space.
				vertices[j] = meshFilterTransform.InverseTransformPoint(DeformDirected(meshFilterTransform.TransformPoint(vertices[j]), origin, direction, magnitude, size));
			}
		}
		for (int k = 0; k < meshColliders.Length; k++)
		{
			Transform meshColliderTransform = meshColliders[k].transform;
			Vector3[] vertices = meshColliderVertices[k];
			for (int l = 0; l < vertices.Length; l++)
			{
				vertices[l] = meshColliderTransform.InverseTransformPoint(DeformDirected(meshColliderTransform.TransformPoint(vertices[l]), origin, direction, magnitude, size));
			}
		}
		foreach (PositionListTracker positionListTracker in positionListTrackers)
		{
			for (int m = 0; m < positionListTracker.positions.Count; m++)
			{
				positionListTracker.positions[m] = positionListTracker.transform.InverseTransformPoint(DeformDirected(positionListTracker.transform.TransformPoint(positionListTracker.positions[m]), origin, direction, magnitude, size));
			}
		}
		foreach (CapsuleCollider capsuleCollider in capsuleColliders)
		{
			Vector3 axis = Vector3.zero;
			axis[capsuleCollider.direction] = 1f;
			// Works on the segment between the two hemisphere centers, so the radius comes off the
			// height first and is added back at the end.
			capsuleCollider.height -= capsuleCollider.radius * 2f;
			Vector3 start = capsuleCollider.transform.TransformPoint(capsuleCollider.center - axis * capsuleCollider.height / 2f);
			Vector3 end = capsuleCollider.transform.TransformPoint(capsuleCollider.center + axis * capsuleCollider.height / 2f);
			start = DeformDirected(start, origin, direction, magnitude, size);
			end = DeformDirected(end, origin, direction, magnitude, size);
			switch (capsuleCollider.direction)
			{
			case 0:
				// Turns the collider's transform so its axis follows the deformed segment.
				capsuleCollider.transform.right = end - start;
				break;
			case 1:
				capsuleCollider.transform.up = end - start;
				break;
			case 2:
				capsuleCollider.transform.forward = end - start;
				break;
			}
			start = capsuleCollider.transform.InverseTransformPoint(start);
			end = capsuleCollider.transform.InverseTransformPoint(end);
			float length = (end - start)[capsuleCollider.direction];
			if (length != 0f)
			{
				// Keeps radius times segment length constant: a segment stretched from 1 to 2
				// halves the radius. A zero length leaves the radius unchanged.
				capsuleCollider.radius = capsuleCollider.radius * capsuleCollider.height / length;
			}
			capsuleCollider.height = length;
			capsuleCollider.height += capsuleCollider.radius * 2f;
			capsuleCollider.center = (start + end) / 2f;
		}
		foreach (PositionTracker positionTracker in positionTrackers)
		{
			Vector3 position = base.transform.TransformPoint(positionTracker.position);
			Vector3 deformedPosition = DeformDirected(position, origin, direction, magnitude, size);
			positionTracker.position = base.transform.InverseTransformPoint(deformedPosition);
			positionTracker.deformationSum += (deformedPosition - position).magnitude;
		}
		foreach (Transform child in childrenToTranslate)
		{
			child.position = DeformDirected(child.position, origin, direction, magnitude, size);
		}
		meshFiltersDirty = true;
		collidersDirty = true;
		deformedThisFixedUpdate = true;
		awake = true;
		return true;
	}

	private Vector3 DeformDirected(Vector3 point, Vector3 origin, Vector3 direction, float magnitude, float size)
	{
		// Positions are measured in units of size; depth runs along direction and lateral lies
		// across it.
		Vector3 offset = (point - origin) / size;
		Vector3 lateral = Vector3.ProjectOnPlane(offset, direction);
		float depth = Vector3.Dot(offset, direction);
		float falloff = 1f / (1f + depth * depth);
		// falloff is 1/(1+depth²), and falloffSlope is its derivative with respect to depth.
		float falloffSlope = -2f * depth / Mathf.Pow(depth * depth + 1f, 2f);
		float lateralFalloff = 1f / (1f + lateral.sqrMagnitude * falloff);
		// At the origin this gives direction times magnitude, and one size ahead on the axis half
		// that. Off the axis, the lateral term pushes points outward ahead of the origin and
		// inward behind it, and lateralFalloff fades everything with sideways distance.
		Vector3 displacement = (-0.5f * lateral * falloffSlope + falloff * direction) * lateralFalloff;
		return point + displacement * magnitude;
	}
}
