/*
 * Extension methods that add a handler to the object's DeepParentChangedListener, creating the
 * listener if absent, and remove one; removal requires the listener to exist.
 */
using UnityEngine;

public static class DeepParentChangedExtension
{
	public static void AddOnDeepParentChanged(this MonoBehaviour self, DeepParentChangedListener.Handler handler)
	{
		DeepParentChangedListener listener = self.GetComponent<DeepParentChangedListener>();
		(listener ? listener : self.gameObject.AddComponent<DeepParentChangedListener>()).OnParentChanged += handler;
	}

	public static void RemoveOnDeepParentChanged(this MonoBehaviour self, DeepParentChangedListener.Handler handler)
	{
		self.GetComponent<DeepParentChangedListener>().OnParentChanged -= handler;
	}
}
