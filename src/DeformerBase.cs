/*
 * Holds hardness, the ratio between deformation energy and displacement.
 */
using UnityEngine;

[AddComponentMenu("")]
public class DeformerBase : DeformerSystemNode
{
	public float hardness = 1000f;
}
