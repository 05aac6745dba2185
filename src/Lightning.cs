/*
 * Every fourth frame redraws a jagged line, open or looped. Random anchor points sit on a sphere
 * of radius size, one every sectionsPerArc points, and are joined by recursive midpoint
 * displacement.
 */
using UnityEngine;

public class Lightning : MonoBehaviour {
	public int sectionsPerArc = 8;
	public int arcs = 4;
	public float size = 1;
	public LineRenderer lineRenderer;
	Vector3[] positions;
	int updates;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if(updates % 4 == 0) {
			bool loop = lineRenderer.loop;
			// Example: 8 sections and 4 arcs give 33 points when open, or 40 when looped; the last
			// looped arc ends at index 40, which wraps to the first anchor.
			int numPositions = sectionsPerArc * (arcs + (loop ? 1 : 0)) + (loop ? 0 : 1);
			if(positions == null || positions.Length != numPositions) {
				positions = new Vector3[numPositions];
				lineRenderer.positionCount = positions.Length;
			}

			for(int i = 0; i < positions.Length; i += sectionsPerArc) {
				positions[i] = Random.onUnitSphere * size;
			}

			for(int i = 0; i < positions.Length - (loop ? 0 : 1); i += sectionsPerArc) {
				ElectrifyPath(i, i + sectionsPerArc, positions);
			}

			lineRenderer.SetPositions(positions);
		}

		updates++;
	}

	void ElectrifyPath(int a, int b, Vector3[] positions) {
		if(Mathf.Abs(b - a) <= 1) return;
		int midIndex = Mathf.FloorToInt((a + b) / 2);
		// Crossing a random flat vector with the segment pushes the midpoint sideways by up to
		// half the segment's length; indices wrap modulo the length for the closing arc.
		positions[midIndex % positions.Length] = (positions[a % positions.Length] + positions[b % positions.Length]) / 2
			+ Vector3.Cross(Random.insideUnitCircle, positions[a % positions.Length] - positions[b % positions.Length]) / 2;
		
		ElectrifyPath(a, midIndex, positions);
		ElectrifyPath(midIndex, b, positions);
	}
}
