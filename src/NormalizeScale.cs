/*
 * Bakes an object's world scale into its meshes and colliders, then sets its own scale so it ends
 * up unscaled while its children keep their world size, rotation and position. Ancestors are
 * normalized first. The component removes itself afterwards, so the work runs once.
 */
using System.Linq;
using System;
using UnityEngine;

struct TransformSnapshot<T0, T1, T2> {
    public T0 scale;
    public T1 rotation;
    public T2 position;
    
    public TransformSnapshot(T0 scale, T1 rotation, T2 position) {
        this.scale = scale;
        this.rotation = rotation;
        this.position = position;
    }
}

public class NormalizeScale : MonoBehaviour {
    bool initialized;
    public bool tweakCapsuleLength = true;

    void Awake() {
        if(!initialized) {
            Init();
        }
    }

    public void Init() {
        {
            var parentScaler = transform.parent ? transform.parent.GetComponentInParent<NormalizeScale>() : null;
            // Parents go first, so the lossy scale read below is taken under an already normalized
            // parent.
            if(parentScaler && !parentScaler.initialized) parentScaler.Init();
        }

        Vector3 scale = transform.lossyScale;
        Vector3 original = transform.localScale;
        // Child world poses are saved before any scale changes and matched back by child index.
        var childData = transform.Cast<Transform>().Select(t => new TransformSnapshot<Vector3, Quaternion, Vector3>(t.lossyScale, t.rotation, t.position)).ToArray();

        foreach(var meshCollider in GetComponents<MeshCollider>()) {
            // Copying the shared mesh leaves other objects that use it unchanged.
            var mesh = Instantiate(meshCollider.sharedMesh);
            mesh.vertices = Array.ConvertAll(mesh.vertices, v => Vector3.Scale(v, scale));
            meshCollider.sharedMesh = mesh;
        }

        foreach(var meshFilter in GetComponents<MeshFilter>()) {
            meshFilter.mesh.vertices = Array.ConvertAll(meshFilter.mesh.vertices, v => Vector3.Scale(v, scale));
        }

        foreach(var capsuleCollider in GetComponents<CapsuleCollider>()) {
            // Removing the end caps first means only the straight part scales along the axis.
            // Example: height 4, radius 1, scale 3 along the axis and 2 across gives (4 - 2) * 3 +
            // 2 * 2 = 10.
            if(tweakCapsuleLength) capsuleCollider.height -= capsuleCollider.radius * 2;
            capsuleCollider.height *= scale[capsuleCollider.direction];
            capsuleCollider.radius *= Mathf.Max(scale[(capsuleCollider.direction + 1) % 3], scale[(capsuleCollider.direction + 2) % 3]);
            if(tweakCapsuleLength) capsuleCollider.height += capsuleCollider.radius * 2;
            capsuleCollider.center = Vector3.Scale(capsuleCollider.center, scale);
        }

        // Dividing by the lossy scale also cancels the parent's share, so the world scale comes
        // out at about one per axis.
        transform.localScale = new Vector3(original.x / scale.x, original.y / scale.y, original.z / scale.z);
        
        for(int i = 0; i < transform.childCount; i++) {
            var child = transform.GetChild(i);
            var data = childData[i];

            child.localScale = Vector3.one;
            // At local scale one, the child's lossy scale shows what the new parent contributes;
            // dividing the saved world scale by it restores the old size.
            child.localScale = new Vector3(data.scale.x / child.lossyScale.x, data.scale.y / child.lossyScale.y, data.scale.z / child.lossyScale.z);
            child.rotation = data.rotation;
            child.position = data.position;
        }
        
        initialized = true;
        Destroy(this);
    }
}
