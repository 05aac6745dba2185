/*
 * Raises an event when the parent of this transform or of any ancestor changes, with level 0 for
 * this object's own parent. Each listener subscribes to a listener on its parent, adding one if
 * needed, so the chain reaches the root and ancestor changes are relayed down with level raised by
 * one. A listener destroys itself once its last handler is removed.
 */
using UnityEngine;

public class DeepParentChangedListener : MonoBehaviour
{
	public delegate void Handler(Transform oldParent, Transform newParent, int level);

	private DeepParentChangedListener parent;

	private bool destroyed;

	private event Handler onParentChanged;

	public event Handler OnParentChanged
	{
		add
		{
			onParentChanged += value;
		}
		remove
		{
			onParentChanged -= value;
			// destroyed stops a listener that is already in OnDestroy from being destroyed again.
			if (onParentChanged == null && !destroyed)
			{
				Object.DestroyImmediate(this);
			}
		}
	}

	private void Awake()
	{
		if ((bool)base.transform.parent)
		{
			parent = base.transform.parent.GetComponent<DeepParentChangedListener>();
			parent = ((bool)parent ? parent : base.transform.parent.gameObject.AddComponent<DeepParentChangedListener>());
			parent.OnParentChanged += DeepParentChanged;
			return;
		}
		parent = null;
	}

	private void OnDestroy()
	{
		destroyed = true;
		if ((bool)parent)
		{
			parent.OnParentChanged -= DeepParentChanged;
		}
	}

	private void OnTransformParentChanged()
	{
		// Unity also calls this when an ancestor's parent changes; if this parent is unchanged,
		// the change arrives through DeepParentChanged instead.
		if ((bool)parent && parent.transform == base.transform.parent)
		{
			return;
		}
		DeepParentChangedListener oldParent = parent;
		if (onParentChanged != null)
		{
			onParentChanged((!oldParent) ? null : oldParent.transform, base.transform.parent, 0);
		}
		if ((bool)base.transform.parent)
		{
			parent = base.transform.parent.GetComponent<DeepParentChangedListener>();
			parent = ((bool)parent ? parent : base.transform.parent.gameObject.AddComponent<DeepParentChangedListener>());
			parent.OnParentChanged += DeepParentChanged;
		}
		else
		{
			parent = null;
		}
		if ((bool)oldParent)
		{
			oldParent.OnParentChanged -= DeepParentChanged;
		}
	}

	private void DeepParentChanged(Transform oldParent, Transform newParent, int level)
	{
		if (onParentChanged != null)
		{
			onParentChanged(oldParent, newParent, level + 1);
		}
	}
}
