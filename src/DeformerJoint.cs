/*
 * Joins two deformers with a Unity joint of type T at anchor, a point in this object's local space
 * that is tracked on both deformers. The joint is built on this deformer's system and connected to
 * the other system's body only when both systems exist and differ. Whenever either deformer
 * changes system, the registration moves and the joint is rebuilt. Each late fixed update while
 * either deformer is awake, the anchors follow the trackers; once their summed displacement
 * exceeds strength, the component destroys itself, releasing both trackers and the joint.
 */
using UnityEngine;

[RequireComponent(typeof(Deformer))]
public class DeformerJoint : MonoBehaviour
{
	public Deformer connectedDeformer;

	public Vector3 anchor;

	protected float strength = 0.4f;

	[System.NonSerialized]
	public float deformation;

	public DeformerSystem system { get; protected set; }

	public DeformerSystem connectedSystem { get; protected set; }

	public Deformer deformer { get; protected set; }
}
public abstract partial class DeformerJoint<T> : DeformerJoint where T : Joint
{
	[System.NonSerialized]
	public T joint;

	private Deformer.PositionTracker positionTracker;

	private Deformer.PositionTracker connectedPositionTracker;

	protected abstract void SetupJoint();

	private void Awake()
	{
		deformer = GetComponent<Deformer>();
	}

	private void Start()
	{
		Vector3 position = base.transform.TransformPoint(anchor);
		positionTracker = deformer.GetTrackedPosition(deformer.transform.InverseTransformPoint(position));
		connectedPositionTracker = connectedDeformer.GetTrackedPosition(connectedDeformer.transform.InverseTransformPoint(position));
		Singleton<Updater>.Instance.OnLateFixedUpdate.Add(-90, UpdateConnection);
		// Called directly once so the joint is set up for the systems already in place.
		DeformerSystemChanged();
		ConnectedDeformerSystemChanged();
		deformer.systemChanged += DeformerSystemChanged;
		connectedDeformer.systemChanged += ConnectedDeformerSystemChanged;
	}

	private void DeformerSystemChanged()
	{
		if ((bool)system)
		{
			system.joints.Remove(this);
		}
		system = deformer.system;
		if ((bool)system)
		{
			system.joints.Add(this);
		}
		DestroyJoint();
		CreateJoint();
	}

	private void ConnectedDeformerSystemChanged()
	{
		if ((bool)connectedSystem)
		{
			connectedSystem.joints.Remove(this);
		}
		connectedSystem = connectedDeformer.system;
		if ((bool)connectedSystem)
		{
			connectedSystem.joints.Add(this);
		}
		DestroyJoint();
		CreateJoint();
	}

	private void CreateJoint()
	{
		if ((bool)system && (bool)connectedSystem && system != connectedSystem)
		{
			joint = system.gameObject.AddComponent<T>();
			joint.connectedBody = connectedSystem.body;
			// Anchors are set from the trackers, so automatic anchor configuration is turned off.
			joint.autoConfigureConnectedAnchor = false;
			UpdateAnchors();
			SetupJoint();
		}
	}

	private void UpdateAnchors()
	{
		joint.anchor = joint.transform.InverseTransformPoint(deformer.transform.TransformPoint(positionTracker.position));
		joint.connectedAnchor = connectedSystem.transform.InverseTransformPoint(connectedDeformer.transform.TransformPoint(connectedPositionTracker.position));
	}

	private void UpdateConnection()
	{
		if (!deformer.awake && !connectedDeformer.awake)
		{
			return;
		}
		deformation = positionTracker.deformationSum + connectedPositionTracker.deformationSum;
		// Breaks on the total of both trackers: 0.25 plus 0.2 exceeds the default of 0.4.
		if (deformation > strength)
		{
			Object.Destroy(this);
		}
		else if ((bool)joint)
		{
			UpdateAnchors();
		}
	}

	private void DestroyJoint()
	{
		if ((bool)joint)
		{
			// Runs before the joint is destroyed, so subclasses can still read its state.
			TearDownJoint();
			Object.Destroy(joint);
		}
	}

	protected virtual void TearDownJoint()
	{
	}

	private void OnDestroy()
	{
		// Either deformer may already be destroyed, hence these checks.
		if ((bool)deformer)
		{
			if ((bool)system)
			{
				system.joints.Remove(this);
			}
			deformer.ReleaseTrackedPosition(positionTracker);
			deformer.systemChanged -= DeformerSystemChanged;
		}
		if ((bool)connectedDeformer)
		{
			if ((bool)connectedSystem)
			{
				connectedSystem.joints.Remove(this);
			}
			connectedDeformer.ReleaseTrackedPosition(connectedPositionTracker);
			connectedDeformer.systemChanged -= ConnectedDeformerSystemChanged;
		}
		if ((bool)Singleton<Updater>.Instance)
		{
			Singleton<Updater>.Instance.OnLateFixedUpdate.Remove(UpdateConnection);
		}
		DestroyJoint();
	}

	private void OnDrawGizmosSelected()
	{
		if (base.enabled)
		{
			Gizmos.color = Color.magenta;
			Gizmos.DrawSphere(base.transform.TransformPoint(anchor), 0.02f);
		}
	}
}
