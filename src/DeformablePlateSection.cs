/*
 * Holds the references and vertex indices DeformablePlate fills for one triangle section.
 */
using UnityEngine;

public class DeformablePlateSection : MonoBehaviour {
	public MeshCollider meshCollider;
	public Rigidbody body;
	public MeshFilter meshFilter;
	public int[] vertices;
}
