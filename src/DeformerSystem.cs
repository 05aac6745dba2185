/*
 * Groups deformers and connectors into one Rigidbody. Each fixed update, deformers no longer
 * reachable from the first deformer through connectors are split off into cloned systems. The
 * Rigidbody's mass properties are then rebuilt from the deformers' mass distributions. Membership
 * flows both ways: adding a deformer pulls in its connectors, and adding a connector pulls in its
 * deformers. Two flags mark when a split check or a mass rebuild is due.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class DeformerSystem : DeformerSystemNode
{
	[NonSerialized]
	public Rigidbody body;
	[NonSerialized]
	public List<Deformer> deformers = new List<Deformer>();
	[NonSerialized]
	public List<Connector> connectors = new List<Connector>();
	[NonSerialized]
	public List<DeformerJoint> joints = new List<DeformerJoint>();
	[NonSerialized]
	public bool potentiallyBroken = true;
	[NonSerialized]
	public bool massDistributionDirty = true;

	void Awake()
	{
		body = GetComponent<Rigidbody>();
		// Mass comes only from the deformers' summed distribution in UpdateSystem.
		body.mass = 0;
		Updater.Instance.OnFixedUpdate.Add(UpdateSystem);
	}

	void OnDestroy()
	{
		if (Updater.Instance)
		{
			Updater.Instance.OnFixedUpdate.Remove(UpdateSystem);
		}
	}

	void UpdateSystem()
	{
		if (potentiallyBroken)
		{
			IdentifyAndBreakApartIslands();
			potentiallyBroken = false;
		}

		if (massDistributionDirty && body)
		{
			// Each deformer's distribution is moved from its own space into this system's local
			// space, and Transform strips scale from the tensor.
			var localMassDistributions = deformers.Select(d => MassDistribution.Transform(d.massDistribution, (transform.worldToLocalMatrix * d.transform.localToWorldMatrix))).ToArray();
			MassDistribution.Sum(localMassDistributions).ApplyToRigidbody(body);
			massDistributionDirty = false;
		}
	}

	void IdentifyAndBreakApartIslands()
	{
		if (deformers.Count == 0)
		{
			return;
		}

		foreach (var deformer in deformers)
		{
			deformer.visited = false;
		}

		foreach (var connector in connectors)
		{
			connector.visited = false;
		}

		MarkVisited(deformers[0]);

		int i = 0;

		// i advances only past deformers that stay, since moving one is expected to shrink
		// deformers. The system check passes over deformers already moved along with an earlier
		// island.
		while (i < deformers.Count)
		{
			var deformer = deformers[i];
			if (!deformer.visited && deformer.system == this)
			{
				deformer.SetSystem(Split(), false);
			}
			else
			{
				++i;
			}
		}
	}

	DeformerSystem Split()
	{
		// Children are detached so the clone copies only this object, then reattached to this
		// system.
		var localTransforms = transform.Cast<Transform>().ToArray();
		foreach (var t in localTransforms)
		{
			t.parent = null;
		}

		// The clone's lists are not serialized, so it starts with them empty and its flags set.
		var newSystem = Instantiate(this);

		foreach (var t in localTransforms)
		{
			t.parent = transform;
		}

		// Copied joints would attach the clone to the same bodies this one is jointed to.
		foreach (var joint in newSystem.GetComponents<Joint>())
		{
			Destroy(joint);
		}

		return newSystem;
	}

	void MarkVisited(Deformer deformer)
	{
		// This is a depth-first flood fill through connectors, and the recursion depth grows with
		// the length of a connector chain.
		if (!deformer.visited)
		{
			deformer.visited = true;

			foreach (var connector in deformer.connections)
			{
				if (!connector.visited)
				{
					connector.visited = true;

					foreach (var connection in connector.connections)
					{
						MarkVisited(connection.deformer);
					}

				}
			}
		}
	}

	public void OnDeformerAdded(Deformer deformer)
	{
		massDistributionDirty = true;
		deformers.Add(deformer);

		foreach (var connector in deformer.connections)
		{
			connector.SetSystem(this, false);
		}
	}

	public void OnDeformerRemoved(Deformer deformer)
	{
		// Removal dirties the mass but does not set potentiallyBroken.
		massDistributionDirty = true;
		deformers.Remove(deformer);
	}

	public void OnConnectorAdded(Connector connector)
	{
		connectors.Add(connector);

		foreach (var connection in connector.connections)
		{
			connection.deformer.SetSystem(this, false);
		}
	}

	public void OnConnectorRemoved(Connector connector)
	{
		connectors.Remove(connector);
	}
}
