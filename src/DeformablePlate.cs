/*
 * Builds a plate from a perimeter polygon. Edges are subdivided, the polygon is split recursively
 * into triangles, and each triangle becomes its own physics section with a thin closed collider
 * and a mass from its area. Attachment points at edge midpoints join neighbouring sections. Each
 * frame, the render mesh averages each vertex's position and normal as carried by every section
 * using it. GenerateMesh must run before GeneratePlateSections.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Eppy;
using UnityEngine;

public class DeformablePlate : MonoBehaviour {

    /// <summary>
    /// Corners in local space, in order; the last one connects back to the first.
    /// </summary>
    public List<Vector3> perimeter;
    public DeformablePlateSection PlateSectionPrefab;

    public float maxEdgeLength = 1;
    public float maxOuterEdgeLength = 1;
    public float colliderThickness = 0.04f;
    public float massPerUnitArea = 100;

    private List<Vector3> vertices;
    private List<int> triangles;
    private Vector3[] normals;
    /// <summary>
    /// Number of sections sharing each vertex; used as the divisor for averaging in UpdateMesh.
    /// </summary>
    private int[] facesPerVertex;
    private List<DeformablePlateSection> sections;
    /// <summary>
    /// Keyed by a vertex index pair with the smaller index first; holds the latest two sections
    /// sharing that edge.
    /// </summary>
    private Dictionary<Tuple<int, int>, Tuple<DeformablePlateSection, DeformablePlateSection>> edgesToSections;
    private Mesh mesh;

    void Start() {
        GenerateMesh();
        GeneratePlateSections();
    }

    void LateUpdate() {
        UpdateMesh();
    }

    void OnDrawGizmos() {
        if (!Application.isPlaying) {
            Gizmos.DrawMesh(mesh, transform.position, transform.rotation, transform.lossyScale);
            Gizmos.color = Color.grey;
            Gizmos.DrawWireMesh(mesh, transform.position, transform.rotation, transform.lossyScale);
        }
    }

    void OnDrawGizmosSelected() {
        if (!Application.isPlaying) {
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireMesh(mesh, transform.position, transform.rotation, transform.lossyScale);
        }
    }

    void GenerateMesh() {
        mesh = new Mesh();

        vertices = new List<Vector3>();
        triangles = new List<int>();
        for (int i = 0; i < perimeter.Count; i++) {
            vertices.Add(perimeter[i]);
            int ii = (i + 1) % perimeter.Count;
            float iiDist = Vector3.Distance(perimeter[i], perimeter[ii]);
            // For example, a 2.5-unit edge with a limit of 1 gives 3 divisions, adding points at
            // 1/3 and 2/3; the far corner is added by the next iteration.
            int divisions = Mathf.CeilToInt(iiDist / maxOuterEdgeLength);
            for (int j = 1; j < divisions; j++) {
                vertices.Add(Vector3.Lerp(perimeter[i], perimeter[ii], (float) j / divisions));
            }
        }

        PolygonToTris(vertices, Enumerable.Range(0, vertices.Count).ToList(), triangles);

        mesh.vertices = vertices.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.RecalculateNormals();
        normals = mesh.normals;

        GetComponent<MeshFilter>().mesh = mesh;
    }

    void GeneratePlateSections() {
        sections = new List<DeformablePlateSection>();
        edgesToSections = new Dictionary<Tuple<int, int>, Tuple<DeformablePlateSection, DeformablePlateSection>>();
        facesPerVertex = new int[vertices.Count];

        for (int i = 0; i < triangles.Count; i += 3) {
            var curVertices = new [] { triangles[i], triangles[i + 1], triangles[i + 2] };
            var A = vertices[curVertices[0]];
            var B = vertices[curVertices[1]];
            var C = vertices[curVertices[2]];
            // Half the thickness along each vertex normal, so the collider is a full thickness
            // deep and centred on the plate.
            var nA = normals[curVertices[0]] * colliderThickness * 0.5f;
            var nB = normals[curVertices[1]] * colliderThickness * 0.5f;
            var nC = normals[curVertices[2]] * colliderThickness * 0.5f;
            var centroid = (A + B + C) / 3;
            // The middle ring is pushed out from the centroid by a quarter of the thickness, just
            // beyond the face triangles.
            var smOffset = colliderThickness / 4;

            /*
				C____    ▲ n      ____B
				 \     |      /
				  \____!____/
				  A    Plate   
			          
			    ▲ v            ▲ v
			   / n            / n
			  /____          /____
			 C     |        B     |      
			 |     |        |     |
			 |     |        |     |
			 |____A|        |____A|

			    ▲ v            ▲ v
			   / n            / n
			  /____          /____
			 C     |        B     |
			 |     |        |     |
			 |     |        |     |
			 |____A|        |____A|
	
			*/
            var colliderMesh = new Mesh {
                vertices = new [] {
                    // Outermost vertices, used for the faces
						A + nA, B + nB, C + nC,
                    // Middle vertices, used to add inner faces, while keeping the inset collider triangles convex
						A + (A - centroid).normalized * smOffset, 
						B + (B - centroid).normalized * smOffset, 
						C + (C - centroid).normalized * smOffset, 

						A + (A - centroid).normalized * smOffset, 
						B + (B - centroid).normalized * smOffset, 
						C + (C - centroid).normalized * smOffset, 
                    // Innermost vertices, used as the outermost vertices for the back-facing triangles
						A - nA, B - nB, C - nC
					},
                normals = new [] {
                    // Stick all the normals out, doesn't matter since we're assuming no rendering here
						nA, nB, nC, 
						nA, nB, nC, 
						-nA, -nB, -nC, 
						-nA, -nB, -nC
					},
                triangles = new [] {
                    // Faces pointed outwards
						0, 1, 2,
						11, 10, 9,

						0, 3, 1,
						1, 3, 4,

						1, 4, 2,
						2, 4, 5,

						2, 5, 0,
						0, 5, 3,

						6, 9, 7,
						7, 9, 10,

						7, 10, 8,
						8, 10, 11,

						8, 11, 6,
						6, 11, 9
					}
            };

            var section = Instantiate(PlateSectionPrefab, transform);
            section.meshCollider.sharedMesh = colliderMesh;
            // Half the cross product's length is the triangle's area. For example, unit legs at a
            // right angle give 0.5 × 100 = 50 mass.
            section.body.mass = Vector3.Cross(B - A, C - A).magnitude / 2 * massPerUnitArea;
            // Indices into the shared vertex list, so UpdateMesh can map them through this
            // section's transform.
            section.vertices = curVertices;
            section.meshFilter.mesh = colliderMesh;
            section.gameObject.SetActive(true);

            sections.Add(section);

            // The prefab needs at least three child attachment points, each placed at one edge
            // midpoint so neighbouring sections' points coincide.
            var attachmentPoints = section.GetComponentsInChildren<AttachmentPoint>();
            attachmentPoints[0].transform.localPosition = (A + B) / 2;
            attachmentPoints[1].transform.localPosition = (B + C) / 2;
            attachmentPoints[2].transform.localPosition = (C + A) / 2;
            foreach (var ap in attachmentPoints) {
                // Enabling runs the proximity search, which joins each point to a coinciding point
                // of an already built neighbour.
                ap.enabled = true;
            }

            AddEdge(curVertices[0], curVertices[1], section);
            AddEdge(curVertices[0], curVertices[2], section);
            AddEdge(curVertices[1], curVertices[2], section);

            foreach (int iVert in curVertices) {
                facesPerVertex[iVert]++;
            }
        }
    }

    void UpdateMesh() {
        var meshVertices = new Vector3[vertices.Count];
        var meshNormals = new Vector3[vertices.Count];
        foreach (var section in sections) {
            foreach (int iVert in section.vertices) {
                var matrix = transform.worldToLocalMatrix * section.transform.localToWorldMatrix;
                meshVertices[iVert] += matrix.MultiplyPoint3x4(vertices[iVert]);
                meshNormals[iVert] += matrix.MultiplyVector(normals[iVert]);
            }
        }
        for (int i = 0; i < vertices.Count; i++) {
            // Averages across sections: a vertex shared by 3 sections gets the mean of 3
            // transformed points.
            meshVertices[i] /= facesPerVertex[i];
            meshNormals[i] /= facesPerVertex[i];
        }

        mesh.vertices = meshVertices;
        mesh.normals = meshNormals;
        mesh.RecalculateBounds();
    }

    void AddEdge(int a, int b, DeformablePlateSection section) {
        // Orders the pair so both triangles sharing an edge produce the same key.
        if (a > b) {
            int t = a;
            a = b;
            b = t;
        }

        Tuple<DeformablePlateSection, DeformablePlateSection> sections;
        if (edgesToSections.TryGetValue(Tuple.Create(a, b), out sections)) {
            edgesToSections[Tuple.Create(a, b)] = Tuple.Create(section, sections.Item1);
        } else {
            edgesToSections[Tuple.Create(a, b)] = Tuple.Create(section, (DeformablePlateSection) null);
        }
    }

    struct Pair<T> {
        public T first;
        public T second;
    }

    /// <summary>
    /// Recursively splits the index polygon in two until every piece is a triangle, appending its
    /// three indices to tris; fewer than three indices add nothing.
    /// </summary>
    void PolygonToTris(List<Vector3> verts, List<int> polygon, List<int> tris) {
        if (polygon.Count < 3) {
            // Not enough points to make a polygon
            return;
        }

        if (polygon.Count == 3) {
            tris.AddRange(polygon);
            return;
        }

        var pair = SplitPoly(verts, polygon);

        PolygonToTris(verts, pair.first, tris);
        PolygonToTris(verts, pair.second, tris);
    }

    Pair<List<int>> SplitPoly(List<Vector3> verts, List<int> poly) {
        float bestDist = float.PositiveInfinity;
        int bestA = 0, bestB = 0;
        // Tries each vertex against the one half way round the ring and keeps the shortest chord.
        // For example, 6 vertices pair 0–3, 1–4, 2–5, and again 3–0.
        for (int curA = 0; curA < poly.Count; curA++) {
            int curB = (curA + poly.Count / 2) % poly.Count;
            float dist = (verts[poly[curA]] - verts[poly[curB]]).sqrMagnitude;
            if (dist < bestDist) {
                bestDist = dist;
                bestA = curA;
                bestB = curB;
            }
        }

        // For example, a chord of 2.3 with a limit of 1 gives 3 pieces and 2 new vertices;
        // coinciding ends still give 1 piece.
        int nSeams = Mathf.Max(Mathf.CeilToInt(Mathf.Sqrt(bestDist) / maxEdgeLength), 1);
        for (int i = 1; i < nSeams; i++) {
            verts.Add(Vector3.Lerp(verts[poly[bestA]], verts[poly[bestB]], (float) i / nSeams));
        }
        int nSeamVert = nSeams - 1;
        // Indices of the seam vertices just appended, ordered from bestA toward bestB.
        var newVertices = Enumerable.Range(verts.Count - nSeamVert, nSeamVert);

        return new Pair<List<int>> {
            first = ModuloRange(poly, bestA, (bestB + 1) % poly.Count).Concat(newVertices.Reverse()).ToList(),
            second = ModuloRange(poly, bestB, (bestA + 1) % poly.Count).Concat(newVertices).ToList()
        };
    }

    static IEnumerable<T> ModuloRange<T>(IList<T> list, int start, int end) {
        // Yields from start up to but not including end, wrapping past the last element; when
        // start equals end, it yields nothing.
        for (int i = start; i != end; i = (i + 1) % list.Count)
            yield return list[i];
    }
}
