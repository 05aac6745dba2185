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

	private float strength = 0.4f;

	[NonSerialized]
	public int island;

	[NonSerialized]
	public bool visited = true;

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
		connections.Add(new Connection
		{
			deformer = deformer,
			tracker = deformer.GetTrackedPosition(deformer.transform.InverseTransformPoint(base.transform.position))
		});
		deformer.connections.Add(this);
	}

	public void Detach(Deformer deformer)
	{
		int num = connections.FindIndex((Connection c) => c.deformer == deformer);
		if (num >= 0)
		{
			connections[num].deformer.ReleaseTrackedPosition(connections[num].tracker);
			connections.RemoveAt(num);
			deformer.connections.Remove(this);
			if ((bool)system)
			{
				system.potentiallyBroken = true;
			}
		}
	}

	private void Start()
	{
		foreach (Deformer item in _deformers)
		{
			Attach(item);
		}
		if (autoConnect)
		{
			Collider[] array = Physics.OverlapSphere(base.transform.position, autoConnectRadius);
			foreach (Collider collider in array)
			{
				Deformer componentInParent = collider.GetComponentInParent<Deformer>();
				if ((bool)componentInParent && !connections.Any((Connection c) => c.deformer == componentInParent))
				{
					Attach(componentInParent);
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
		Vector3 vector = Vector3.zero;
		float num = 0f;
		foreach (Connection connection in connections)
		{
			Vector3 vector2 = connection.deformer.transform.TransformPoint(connection.tracker.position);
			vector += vector2 * connection.deformer.hardness;
			num += connection.deformer.hardness;
		}
		vector /= num;
		foreach (Connection connection2 in connections)
		{
			Vector3 vector3 = connection2.deformer.transform.TransformPoint(connection2.tracker.position);
			Vector3 normalized = (vector - vector3).normalized;
			float magnitude = (vector - vector3).magnitude;
			connection2.deformer.DeformMagnitude(vector3, normalized, magnitude);
			connection2.deformation = connection2.tracker.deformationSum;
			connection2.tracker.lastPosition = connection2.tracker.position;
		}
		base.transform.position = vector;
		for (int num2 = connections.Count - 1; num2 >= 0; num2--)
		{
			if (connections[num2].deformation > strength)
			{
				Detach(connections[num2].deformer);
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
