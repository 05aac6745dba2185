/*
 * Links rigidbodies by attachment points: when a point is enabled within 0.02 units of an already
 * enabled point, it adds a DeformableJoint between their bodies. A static list holds every enabled
 * point for this search. Each side of a link records the other point and the shared joint, so
 * AverageAttachedPosition can blend their positions.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttachmentPoint : MonoBehaviour {
    private class AttachmentInfo {
        public AttachmentPoint attachment;
        public DeformableJoint joint;
    }

    private static List<AttachmentPoint> attachmentPoints = new List<AttachmentPoint>();
    private List<AttachmentInfo> attachments = new List<AttachmentInfo>();

    [Tooltip("Defaults to parent's RigidBody")]
    public Rigidbody body;
    private bool autoAttach = true;

    void Awake() {
        if (!body) {
            body = GetComponentInParent<Rigidbody>();
        }
    }

    void OnEnable() {
        if (autoAttach) {
            foreach (var other in attachmentPoints) {
                if (Vector3.Distance(transform.position, other.transform.position) < 0.02) {
                    Attach(other);
                }
            }
        }
        // Added only after the search, so a point never attaches to itself.
        attachmentPoints.Add(this);
    }

    void OnDisable() {
        attachmentPoints.Remove(this);
    }

    public void Attach(AttachmentPoint other) {
        var joint = body.gameObject.AddComponent<DeformableJoint>();
        joint.connectedBody = other.body;
        joint.anchor = transform.localPosition;
        attachments.Add(new AttachmentInfo { attachment = other, joint = joint });
        other.attachments.Add(new AttachmentInfo { attachment = this, joint = joint });
    }

    public Vector3 AverageAttachedPosition() {
        // Links whose joint was destroyed are dropped first. For example, with two live links the
        // result is the mean of three positions.
        attachments.RemoveAll(info => !info.joint);
        var position = transform.position;
        foreach (var info in attachments) {
            position += info.attachment.transform.position;
        }
        position /= attachments.Count + 1;
        return position;
    }
}
