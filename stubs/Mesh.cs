// Stand-in for the Unity engine: meshes, line renderers, audio sources and cameras, which hold data (see README.md).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// Arrays are replaced, never changed in place: Instantiate copies a mesh with MemberwiseClone.
	public class Mesh : Object
	{
		internal Vector3[] verts = new Vector3[0];
		Vector3[] norms = new Vector3[0];
		int[] tris = new int[0];
		internal MeshFilter owner;
		public Bounds bounds;

		public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }

		public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])value.Clone(); }

		public int[] triangles { get => (int[])tris.Clone(); set => tris = (int[])value.Clone(); }

		public void GetVertices(List<Vector3> vertices)
		{
			vertices.Clear();
			vertices.AddRange(verts);
		}

		public void RecalculateNormals()
		{
			var n = new Vector3[verts.Length];
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 a = verts[tris[i]], face = Vector3.Cross(verts[tris[i + 1]] - a, verts[tris[i + 2]] - a);
				for (int k = 0; k < 3; k++)
				{
					n[tris[i + k]] += face;
				}
			}
			norms = Array.ConvertAll(n, v => v.normalized);
		}

		public void RecalculateBounds()
		{
			bounds = verts.Length == 0 ? default : new Bounds(verts[0], Vector3.zero);
			foreach (var v in verts)
			{
				bounds.Encapsulate(v);
			}
		}

		public void MarkDynamic()
		{
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		// The filter's own mesh: a copy of the shared one made on first use (also after the filter was cloned).
		public Mesh mesh
		{
			get
			{
				if (!sharedMesh || sharedMesh.owner != this)
				{
					sharedMesh = sharedMesh ? Instantiate(sharedMesh) : new Mesh();
					sharedMesh.owner = this;
				}
				return sharedMesh;
			}
			set
			{
				sharedMesh = value;
				value.owner = this;
			}
		}
	}

	public class LineRenderer : Component
	{
		Vector3[] positions = new Vector3[0];
		public bool loop;

		public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }

		public void SetPositions(Vector3[] positions) => Array.Copy(positions, this.positions, Math.Min(positions.Length, this.positions.Length));

		public Vector3 GetPosition(int index) => positions[index];
	}

	public class AudioSource : Behaviour
	{
		public float pitch = 1, volume = 1;
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60, aspect = 16f / 9;

		// Half the view's height at depth one.
		float Half => MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3(p.x / (p.z * Half * aspect) / 2 + 0.5f, p.y / (p.z * Half) / 2 + 0.5f, p.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float z = position.z;
			return transform.position + transform.rotation * new Vector3((position.x - 0.5f) * 2 * z * Half * aspect, (position.y - 0.5f) * 2 * z * Half, z);
		}
	}
}
