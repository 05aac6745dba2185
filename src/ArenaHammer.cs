/*
 * Swings a hinge joint's motor forward for one second and back for one second, after a half-second
 * delay, whenever a collider stays inside this object's trigger.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ArenaHammer : MonoBehaviour {

    public HingeJoint joint;

    private bool ready = true;

    public IEnumerator Swing() {
        if (ready) {

            // Cleared before the first yield, so coroutines started on later trigger steps return
            // at once until the swing ends.
            ready = false;
            yield return new WaitForSeconds(0.5f);

            JointMotor motor = joint.motor;
            motor.targetVelocity = Mathf.Abs(motor.targetVelocity);
            joint.motor = motor;

            yield return new WaitForSeconds(1);

            motor.targetVelocity = -Mathf.Abs(motor.targetVelocity);
            joint.motor = motor;

            yield return new WaitForSeconds(1);
            ready = true;
        }
    }

    void OnTriggerStay(Collider other) {
        StartCoroutine(Swing());
    }
}
