/*
 * Drives a hinge joint motor from throttle and torque settings and scales the target speed by the
 * Health value, so a damaged motor turns slower. An engine sound's pitch and volume follow the
 * joint's speed. PowerDraw estimates power from the torque needed to reach the target speed within
 * one physics step.
 */
using UnityEngine;
using Deforma;

[RequireComponent(typeof(Health))]
public class ElectricMotor : MonoBehaviour {
    [Tooltip("Newton Meters")]
    public float maxTorque =  40f;
    [Tooltip("Degrees per Second")]
    public float maxVelocity = 1200f;

    public bool torqueBasedControl;
    public float targetThrottle = 0f;
    public float normalizedTorque = 0f;
    public DeformerHingeJoint joint;
    
    public AudioSource sound;
    Health health;
    float pitchVelocity;

    void Start() {
        if(!joint) joint = GetComponent<DeformerHingeJoint>();
        if(!sound) sound = GetComponent<AudioSource>();
        health = GetComponent<Health>();
    }

    void FixedUpdate() {
        if(joint) {
            var motor = joint.motor;

            // Example: throttle 0.5, 1200 deg/s and health 0.5 give a 300 deg/s target.
            motor.targetVelocity = targetThrottle * maxVelocity * health.health;
            motor.force = normalizedTorque * maxTorque;
            
            joint.motor = motor;
        }

        if(sound) {
            if(joint && joint.joint) {
                sound.pitch = Mathf.SmoothDamp(sound.pitch, joint.joint.velocity / maxVelocity * 1f, ref pitchVelocity, 0.05f);
                // Volume peaks once the absolute pitch reaches 0.5; with the defaults that peak is
                // 0.01 * 1200 * 40 / 100000 = 0.0048.
                sound.volume = Mathf.Clamp01(Mathf.Abs(sound.pitch) * 2) * 0.01f * maxVelocity * maxTorque / 100000f;
            }
            else {
                sound.volume = 0f;
            }
        }
    }

    public float PowerDraw() { // in watts
        if(joint && joint.joint) {
            var a = joint.system.body;
            var b = joint.connectedSystem.body;
            var axis = transform.TransformDirection(joint.axis).normalized;
            
            float relVel = Vector3.Dot(axis, a.angularVelocity - b.angularVelocity);
            float targetVelocity = targetThrottle * maxVelocity;

            if(joint.joint.useLimits) {
                targetVelocity = Mathf.Clamp(targetVelocity, (joint.joint.limits.min - joint.joint.angle) / Time.fixedDeltaTime, (joint.joint.limits.max - joint.joint.angle) / Time.fixedDeltaTime);
            }

            float deltaVel = targetVelocity * Mathf.Deg2Rad - relVel;
            
            // Effective inertia about the axis: the axis is turned into the body's principal
            // frame, scaled by the diagonal tensor, turned back to world space and projected onto
            // the axis.
            float effInertiaA = Vector3.Dot(a.transform.TransformVector(a.inertiaTensorRotation * Vector3.Scale(a.inertiaTensor, (Quaternion.Inverse(a.inertiaTensorRotation) * a.transform.InverseTransformVector(axis)))), axis);
            float effInertiaB = Vector3.Dot(b.transform.TransformVector(b.inertiaTensorRotation * Vector3.Scale(b.inertiaTensor, (Quaternion.Inverse(b.inertiaTensorRotation) * b.transform.InverseTransformVector(axis)))), axis);
            
            // Torque that closes deltaVel in one fixed step, shared through both bodies' reduced
            // inertia, then capped by the torque setting.
            var requiredTorque = deltaVel / (1/effInertiaA + 1/effInertiaB) / Time.fixedDeltaTime;
            var torque = Mathf.Clamp(requiredTorque, -maxTorque * normalizedTorque, maxTorque * normalizedTorque);

            // Uses maxVelocity in rad/s, so it assumes full speed: 40 N·m at 1200 deg/s gives
            // about 838 W.
            return Mathf.Abs(torque * maxVelocity * Mathf.Deg2Rad);
        }

        return 0f;
    }
}
