/*
 * Joins several deformers at one shared point, keeping a position tracker on each. Start links the
 * serialized deformers plus any deformer whose collider lies within autoConnectRadius, then joins
 * the enclosing system. Each late fixed update, while a linked deformer is awake,
 * UpdateConnections pulls every tracked point toward their hardness-weighted center and moves the
 * connector there. It then drops links whose tracker has moved more than strength in total, and
 * destroys the connector once one link or none remains. Attach and Detach keep this list and each
 * deformer's connections list in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Connector : DeformerSystemNode
{
	public class Connection
	{
		public Deformer deformer;
		public Deformer.PositionTracker tracker;
		public float deformation;
	}

	[SerializeField]
	private List<Deformer> _deformers = new List<Deformer>();

	public List<Connection> connections = new List<Connection>();

	public bool autoConnect = true;

	public float autoConnectRadius = 0.05f;

	/// <summary>
	/// Limit on a tracker's summed displacement; a link whose total exceeds it is detached.
	/// </summary>
	private float strength = 0.4f;

	[NonSerialized]
	public int island;

	[NonSerialized]
	public bool visited = true;

	public DeformerSystem system { get; private set; }

	public event Action systemChanged;

	/// <summary>
	/// Leaves the old system, moves this object under the new one unless it is already beneath it,
	/// joins it, then raises systemChanged; passing the current system does nothing.
	/// </summary>
	public void SetSystem(DeformerSystem value, bool alreadyParented = false)
	{
		if (system == value)
		{
			return;
		}
		if ((bool)system)
		{
			system.OnConnectorRemoved(this);
		}
		system = value;
		if ((bool)system)
		{
			if (!alreadyParented && !base.transform.IsChildOf(system.transform))
			{
				base.transform.parent = system.transform;
			}
			system.OnConnectorAdded(this);
		}
		if (this.systemChanged != null)
		{
			this.systemChanged();
		}
	}

	public void Attach(Deformer deformer)
	{
		// The tracker starts at the connector's current world position, stored in the deformer's
		// local space. Attach itself does not reject a deformer that is already linked.
		connections.Add(new Connection
		{
			deformer = deformer,
			tracker = deformer.GetTrackedPosition(deformer.transform.InverseTransformPoint(base.transform.position))
		});
		deformer.connections.Add(this);
	}

	public void Detach(Deformer deformer)
	{
		int index = connections.FindIndex((Connection c) => c.deformer == deformer);
		if (index >= 0)
		{
			connections[index].deformer.ReleaseTrackedPosition(connections[index].tracker);
			connections.RemoveAt(index);
			deformer.connections.Remove(this);
			if ((bool)system)
			{
				system.potentiallyBroken = true;
			}
		}
	}

	private void Start()
	{
		foreach (Deformer deformer in _deformers)
		{
			Attach(deformer);
		}
		if (autoConnect)
		{
			foreach (Collider collider in Physics.OverlapSphere(base.transform.position, autoConnectRadius))
			{
				Deformer deformer = collider.GetComponentInParent<Deformer>();
				// Several colliders of the same deformer within range attach it only once.
				if ((bool)deformer && !connections.Any((Connection c) => c.deformer == deformer))
				{
					Attach(deformer);
				}
			}
		}
		if (!system)
		{
			SetSystem(GetComponentInParent<DeformerSystem>(), alreadyParented: true);
		}
		Singleton<Updater>.Instance.OnLateFixedUpdate.Add(-100, UpdateConnections);
	}

	private void OnDestroy()
	{
		if ((bool)Singleton<Updater>.Instance)
		{
			Singleton<Updater>.Instance.OnLateFixedUpdate.Remove(UpdateConnections);
		}
		while (connections.Count > 0)
		{
			Detach(connections[0].deformer);
		}
		SetSystem(null);
	}

	private void UpdateConnections()
	{
		if (!AnyAwake())
		{
			return;
		}
		Vector3 center = Vector3.zero;
		float totalHardness = 0f;
		foreach (Connection connection in connections)
		{
			Vector3 position = connection.deformer.transform.TransformPoint(connection.tracker.position);
			center += position * connection.deformer.hardness;
			totalHardness += connection.deformer.hardness;
		}
		// Example: hardness 1000 at x=0 and 3000 at x=4 give a center of (0+12000)/4000 = 3. An
		// empty connection list never gets here, because AnyAwake then returns false.
		center /= totalHardness;
		foreach (Connection connection in connections)
		{
			Vector3 position = connection.deformer.transform.TransformPoint(connection.tracker.position);
			Vector3 direction = (center - position).normalized;
			float distance = (center - position).magnitude;
			// DeformMagnitude multiplies by hardness and DeformEnergy divides it back out, so each
			// point is pushed by its full distance to the center: in the example, 3 toward +x and
			// 1 toward -x.
			connection.deformer.DeformMagnitude(position, direction, distance);
			connection.deformation = connection.tracker.deformationSum;
			connection.tracker.lastPosition = connection.tracker.position;
		}
		base.transform.position = center;
		// Walks backwards because Detach removes entries from this list.
		for (int i = connections.Count - 1; i >= 0; i--)
		{
			if (connections[i].deformation > strength)
			{
				Detach(connections[i].deformer);
			}
		}
		if (connections.Count <= 1)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private bool AnyAwake()
	{
		foreach (Connection connection in connections)
		{
			if (connection.deformer.awake || connection.deformer.awake)
			{
				return true;
			}
		}
		return false;
	}

	private void OnDrawGizmosSelected()
	{
		if (!base.enabled)
		{
			return;
		}
		Gizmos.color = Color.blue;
		Gizmos.DrawWireSphere(base.transform.position, autoConnectRadius);
		Gizmos.color = Color.magenta;
		foreach (Connection connection in connections)
		{
			Gizmos.DrawSphere(connection.deformer.transform.TransformPoint(connection.tracker.position), 0.025f);
		}
	}
}
