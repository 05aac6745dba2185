/*
 * Adds nothing to DeformerBase, so it carries only what DeformerBase defines.
 */
using UnityEngine;

public class NonDeformer : DeformerBase
{
}
