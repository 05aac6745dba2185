/*
 * Draws a wandering line as a scrolling buffer. Each frame the points shift down by stepsPerFrame,
 * and the freed tail is refilled by a random walk kept inside a sphere of boundaryRadius around
 * the local origin. Generate turns the walk on for a set time; after that, new points repeat the
 * last one.
 */
using UnityEngine;
using System.Collections;

public class ElectricityEffect : MonoBehaviour {
	public int numPositions = 256;
	public int stepsPerFrame = 50;
	public LineRenderer lineRenderer;
	public float stepSize = 0.1f;
	public float stepRotation = 0.5f;
	public float boundaryRadius = 1.0f;
	public bool generating = true;
	Vector3[] positions;
	Vector3 currentHeading;

	void OnValidate() {
		if(numPositions < 0) {
			numPositions = 0;
		}
		if(stepsPerFrame < 0) {
			stepsPerFrame = 0;
		}
	}

	void Update() {
		if(positions == null || positions.Length != numPositions) {
			positions = new Vector3[numPositions];
			lineRenderer.positionCount = numPositions;

			currentHeading = Random.onUnitSphere;
		}

		// With 256 points and 50 steps, entries 0..205 take the old 50..255, and 206..255 are new.
		for(int i = 0; i < positions.Length - stepsPerFrame; i++) {
			positions[i] = positions[i + stepsPerFrame];
		}

		for(int i = Mathf.Max(positions.Length - stepsPerFrame, 1); i < positions.Length; i++) {
			if(generating) {
				currentHeading = Quaternion.Slerp(Quaternion.identity, Random.rotationUniform, stepRotation) * currentHeading;
				positions[i] = positions[i - 1] + currentHeading * stepSize;
				if(positions[i].sqrMagnitude > boundaryRadius * boundaryRadius) {
					// Reversing and moving back two steps puts the point one step behind the
					// previous point.
					currentHeading = -currentHeading;
					positions[i] += currentHeading * stepSize * 2;
				}
			} else {
				positions[i] = positions[i - 1];
			}
		}

		lineRenderer.SetPositions(positions);
	}
	
	public void Generate(float time) {
		// A new call replaces whatever time was left.
		StopAllCoroutines();
		StartCoroutine(GenerateCoroutine(time));
	}

	IEnumerator GenerateCoroutine(float time) {
		generating = true;

		yield return new WaitForSeconds(time);

		generating = false;
	}
}
