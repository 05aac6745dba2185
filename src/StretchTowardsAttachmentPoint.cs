/*
 * Keeps its position, turns its z axis toward the target's averaged position, and scales z so
 * intrinsicLength spans the distance; 3 units with a length of 1.5 gives a scale of 2.
 */
using UnityEngine;

public class StretchTowardsAttachmentPoint : MonoBehaviour {
    public AttachmentPoint target;
    public float intrinsicLength = 1f;

    void LateUpdate() {
        var pos = target.AverageAttachedPosition();
        transform.LookAt(pos, transform.parent.up);
        var localScale = transform.localScale;
        localScale.z = (pos - transform.position).magnitude / intrinsicLength;
        transform.localScale = localScale;
    }
}
