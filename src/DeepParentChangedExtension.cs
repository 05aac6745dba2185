using UnityEngine;

public static class DeepParentChangedExtension
{
	public static void AddOnDeepParentChanged(this MonoBehaviour self, DeepParentChangedListener.Handler handler)
	{
		(self.GetComponent<DeepParentChangedListener>() ?? self.gameObject.AddComponent<DeepParentChangedListener>()).OnParentChanged += handler;
	}

	public static void RemoveOnDeepParentChanged(this MonoBehaviour self, DeepParentChangedListener.Handler handler)
	{
		self.GetComponent<DeepParentChangedListener>().OnParentChanged -= handler;
	}
}
