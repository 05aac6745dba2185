/*
 * Breaks the object into separate physics pieces when a collision impulse is large enough, then
 * rejoins them two physics steps later; the D and R keys do the same by hand. Decompose gives each
 * ImpactCrunchUnit child its own Rigidbody and freezes the parent body, and Recompose hands the
 * pieces' momentum back to the parent before removing their bodies. The decomposed flag keeps the
 * two calls alternating.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class ImpactCrunch : MonoBehaviour
{
	// cache rigidbodies
	Rigidbody body;
	ImpactCrunchUnit[] subunits;
	bool decomposed;
	
	
	float forceAbsortionFactor = 0.5f;
	// Use this for initialization
	void Start ()
	{
		body = GetComponent<Rigidbody> ();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (Input.GetKeyDown (KeyCode.R) && decomposed)
			Recompose ();
		if (Input.GetKeyDown (KeyCode.D) && !decomposed)
			Decompose ();

	}

	// decomposes when collided
	void OnCollisionEnter (Collision collision)
	{
		Debug.Log(collision.impulse.magnitude);
		// Squared magnitude above 100 means an impulse magnitude above 10.
		if (collision.impulse.sqrMagnitude > 100) {
			Debug.Log ("Collision");
			Vector3 point = collision.contacts [0].point;
			// With the factor at 0.5 each body gets a quarter of the impulse, so an impulse of 20
			// pushes each side by 5, in opposite directions.
			body.AddForceAtPosition (collision.impulse / 2 * (1 - forceAbsortionFactor), point, ForceMode.Impulse);
			// add to colliding object as well
			if (collision.rigidbody) {
				collision.rigidbody.AddForceAtPosition (-collision.impulse / 2 * (1 - forceAbsortionFactor),
	                                       point, ForceMode.Impulse);
					
			}
			if (!decomposed) {
				Decompose ();
				StartCoroutine(RecomposeAfterFixedUpdates(2));
			}
		}
	}
	System.Collections.IEnumerator RecomposeAfterFixedUpdates(int n) {
		while (n>0) {
				yield return new WaitForFixedUpdate();
				n--;
		}
		Recompose ();
	}

	void Decompose ()
	{
		if (decomposed)
			return;
		Debug.Log ("Decompose");
		subunits = GetComponentsInChildren<ImpactCrunchUnit> ();
		// Scales the pieces so their masses add up to the parent's mass; parent 10 with units of 2
		// and 3 gives a factor of 2, so masses of 4 and 6.
		float massAbsorptionFactor = body.mass / subunits.Sum (unit => unit.mass);
		foreach (var unit in subunits) {
			unit.body = unit.gameObject.AddComponent<Rigidbody> ();
			unit.body.mass = unit.mass * massAbsorptionFactor;
			unit.body.velocity = body.GetPointVelocity (unit.body.position);
			unit.body.angularVelocity = body.angularVelocity;
		}
		// the core rigidbody will be idle while the children are moving
		body.isKinematic = true;

		decomposed = true;
	}

	void Recompose ()
	{
	
		if (!decomposed)
			return;
		Debug.Log ("Recompose");
		// inverse of Decompose
		body.isKinematic = false;
		// Uses the subunits array stored by the last Decompose.
		foreach (var unit in subunits) {
			body.AddForceAtPosition (unit.body.GetPointVelocity (body.worldCenterOfMass) * unit.body.mass,
				body.worldCenterOfMass, ForceMode.Impulse);
			body.AddTorque (unit.body.angularVelocity * unit.body.mass, ForceMode.Impulse);
			Destroy (unit.body);
		}
		// adjust center of mass and Moment of Inertia for proper physics simulation
		body.ResetCenterOfMass ();
		body.ResetInertiaTensor ();

		decomposed = false;

	}


}
