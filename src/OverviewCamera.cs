/*
 * Keeps every object tagged ControlBoard in view. Each physics step it aims at the centre of their
 * padded viewport bounds, holds a player-set pitch, yaws on input, and moves along its view
 * direction until the widest board fits. The pose is computed on an unsmoothed virtual transform,
 * and the real camera then eases toward it.
 */
using UnityEngine;

public class OverviewCamera : MonoBehaviour {
    public float padding = 2;
    public float smoothSpeed = 0.5f;
    public float xAngle = 45;
    public float minXAngle = 5;
    public float maxXAngle = 85;
    public float inputSensitivity = 100;
    Vector3 positionVelocity;
    Vector3 rotationVelocity;
    Vector3 virtualPosition;
    Vector3 virtualRotation;

    void Start() {
        virtualPosition = transform.position;
        virtualRotation = transform.eulerAngles;
    }

    void FixedUpdate() {
        // The Camera Pitch and Camera Yaw axes must exist in the input settings; sensitivity is
        // degrees per second at full input.
        float deltaPitch = Input.GetAxis("Camera Pitch") * Time.fixedDeltaTime * inputSensitivity;
        float deltaYaw = Input.GetAxis("Camera Yaw") * Time.fixedDeltaTime * inputSensitivity;
        xAngle += deltaPitch;
        xAngle = Mathf.Clamp(xAngle, minXAngle, maxXAngle);

        var oldPosition = transform.position;
        var oldRotation = transform.eulerAngles;
        // Framing starts from the previous target pose, not the eased one, so smoothing lag never
        // feeds back into the target.
        transform.position = virtualPosition;
        transform.eulerAngles = virtualRotation;
        
        var camera = GetComponent<Camera>();

        var boards = GameObject.FindGameObjectsWithTag("ControlBoard");
        if(boards.Length == 0) {
            transform.position = oldPosition;
            transform.eulerAngles = oldRotation;
            return;
        }

        Vector3 min = Vector3.positiveInfinity;
        Vector3 max = Vector3.negativeInfinity;
        foreach(var board in boards) {
            Vector3 pos = camera.WorldToViewportPoint(board.transform.position);
            // Dividing padding by depth turns a world margin into a viewport margin that shrinks
            // with distance.
            min = Vector3.Min(min, pos - Vector3.one * padding / pos.z);
            max = Vector3.Max(max, pos + Vector3.one * padding / pos.z);
        }

        Vector3 targetPos = (min + max) / 2f;
        Vector3 worldTargPos = camera.ViewportToWorldPoint(targetPos);

        transform.LookAt(worldTargPos);
        transform.RotateAround(worldTargPos, transform.right, xAngle - transform.eulerAngles.x);
        transform.RotateAround(worldTargPos, Vector3.up, deltaYaw);

        float dist = Mathf.Infinity;
        foreach(var board in boards) {
            Vector3 pos = camera.WorldToViewportPoint(board.transform.position);
            float rad = Mathf.Max(Mathf.Abs(pos.x - 0.5f), Mathf.Abs(pos.y - 0.5f)) + padding / pos.z;
            // Example: a board at viewport x 0.9, depth 10, padding 2 gives rad 0.6 and (1 - 1.2)
            // * 10 = -2, so the camera backs off 2. The smallest value wins, which fits the
            // tightest board.
            dist = Mathf.Min(dist, (1 - rad * 2) * pos.z);
        }
        transform.position += transform.forward * dist;

        virtualPosition = transform.position;
        virtualRotation = transform.eulerAngles;

        transform.position = Vector3.SmoothDamp(oldPosition, virtualPosition, ref positionVelocity, smoothSpeed);
        transform.eulerAngles = new Vector3(
            Mathf.SmoothDampAngle(oldRotation.x, virtualRotation.x, ref rotationVelocity.x, smoothSpeed),
            Mathf.SmoothDampAngle(oldRotation.y, virtualRotation.y, ref rotationVelocity.y, smoothSpeed),
            Mathf.SmoothDampAngle(oldRotation.z, virtualRotation.z, ref rotationVelocity.z, smoothSpeed)
        );
    }
}
