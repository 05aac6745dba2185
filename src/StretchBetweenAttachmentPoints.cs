/*
 * Each late frame, places this object at the first point's averaged position, faces it toward the
 * second using the parent's up, and scales local z so intrinsicLength spans the gap.
 */
using UnityEngine;

public class StretchBetweenAttachmentPoints : MonoBehaviour {
    public AttachmentPoint target1;
    public AttachmentPoint target2;
    public float intrinsicLength = 1f;

    void LateUpdate() {
        transform.position = target1.AverageAttachedPosition();
        var pos2 = target2.AverageAttachedPosition();
        transform.LookAt(pos2, transform.parent.up);
        var localScale = transform.localScale;
        localScale.z = (pos2 - transform.position).magnitude / intrinsicLength;
        transform.localScale = localScale;
    }
}
