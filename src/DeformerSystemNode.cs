/*
 * Empty base component, hidden from the Add Component menu, one per GameObject.
 */
using UnityEngine;

[AddComponentMenu(""), DisallowMultipleComponent]
public class DeformerSystemNode : MonoBehaviour
{
}
