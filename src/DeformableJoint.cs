/*
 * Wraps a position-locked ConfigurableJoint whose slerp drive holds a target rotation, and lets
 * that target bend when the joined bodies twist past an elastic angle. Setting connectedBody
 * records the starting relative rotation that later checks measure from. Every fourth physics
 * step, the twist beyond the elastic limit is added to the target and to a fatigue total. Once
 * fatigue passes 1, the component destroys itself and its joint.
 */
using UnityEngine;

public class DeformableJoint : MonoBehaviour {

    public ConfigurableJoint joint;

    public float fatigue;
    public float angularElasticDeformationLimit = 15;
    public float angularPlasticDeformationLimit = 60;

    public Vector3 anchor { get { return joint.anchor; } set { joint.anchor = value; } }
    public Rigidbody connectedBody { get { return joint.connectedBody; } set { joint.connectedBody = value; connectedTransform = joint.connectedBody.transform; initialRotation = Quaternion.Inverse(connectedBody.transform.rotation) * transform.rotation; UpdateInverseTargetRelativeRotation(); } }

    private Transform connectedTransform;
    private float precomputedElasticDeformationThreshhold;
    private Quaternion initialRotation;
    private Quaternion inverseTargetRelativeRotation;
    private int stepCount;

    // Use this for initialization
    void Awake() {
        joint = gameObject.AddComponent<ConfigurableJoint>();
        joint.xMotion = joint.yMotion = joint.zMotion = ConfigurableJointMotion.Locked;
        joint.rotationDriveMode = RotationDriveMode.Slerp;
        var slerpDrive = joint.slerpDrive;
        joint.slerpDrive = new JointDrive {
            positionSpring = 1e10f,
            positionDamper = 1e3f,
            maximumForce = slerpDrive.maximumForce
        };
        joint.enablePreprocessing = false;

        // Cosine of half the limit, compared with a quaternion's w, which is cos(angle/2); a
        // smaller w means a larger angle.
        precomputedElasticDeformationThreshhold = Mathf.Cos(angularElasticDeformationLimit * Mathf.Deg2Rad / 2);
        // A random start staggers which physics step each joint checks on.
        stepCount = Random.Range(0, 8);
    }

    void FixedUpdate() {
        if (((stepCount += 1) % 4) != 0) {
            return;
        }

        Quaternion currentRelativeRotation = Quaternion.Inverse(transform.rotation) * connectedTransform.rotation;
        Quaternion requiredRotation = inverseTargetRelativeRotation * currentRelativeRotation;
        if (requiredRotation.w < precomputedElasticDeformationThreshhold) {
            float requiredRotationAngle = 2 * Mathf.Acos(requiredRotation.w) * Mathf.Rad2Deg;
            float cappedDeformationAngle = requiredRotationAngle - angularElasticDeformationLimit;
            Quaternion cappedRotation = currentRelativeRotation * initialRotation;

            // Moves the target toward the current pose by only the excess over the elastic limit.
            joint.targetRotation = Quaternion.RotateTowards(joint.targetRotation, cappedRotation, cappedDeformationAngle);
            UpdateInverseTargetRelativeRotation();

            // For example, a 30° twist with a 15° elastic limit adds 15/60 = 0.25 fatigue.
            fatigue += cappedDeformationAngle / angularPlasticDeformationLimit;
            if (fatigue > 1) {
                Destroy(this);
            }
        }
    }

    void UpdateInverseTargetRelativeRotation() {
        inverseTargetRelativeRotation = Quaternion.Inverse(joint.targetRotation) * initialRotation;
    }

    void OnDestroy() {
        Destroy(joint);
    }
}
