/*
 * Redraws a quad each frame whose four corners are the averaged positions of four attachment
 * points, converted to this object's local space, as triangles 0-1-2 and 0-2-3.
 */
using System;
using UnityEngine;

public class RenderPlate : MonoBehaviour {
    public MeshFilter meshFilter;
    public AttachmentPoint[] attachmentPoints;

    // Use this for initialization
    void Start() {
        meshFilter.mesh = new Mesh();
        meshFilter.mesh.MarkDynamic();
    }

    // Update is called once per frame
    void Update() {
        var mesh = meshFilter.mesh;
        mesh.vertices = Array.ConvertAll(attachmentPoints, a => transform.InverseTransformPoint(a.AverageAttachedPosition()));
        mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
        mesh.RecalculateNormals();
    }
}
