/*
 * Marker property attribute with no settings, for tagging serialized fields.
 */
using UnityEngine;

public class ReadOnlyAttribute :PropertyAttribute {
}
