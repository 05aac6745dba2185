/*
 * Tests the deformable plate pieces. DeformablePlate triangulates a 2×2 square perimeter and
 * builds one DeformablePlateSection per triangle from PlateSectionPrefab, with DeformableJoints
 * along shared edges, and moving a section moves its mesh corners by a share. DeformableJoint
 * keeps the current bend as its rest state, gathers fatigue and breaks. The visual test checks
 * RenderPlate and the two stretch components.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlateTests
{
	/// <summary>
	/// The smaller vertex index goes first, so both triangles that share an edge produce the same
	/// key.
	/// </summary>
	static (int, int) E(int a, int b) => a < b ? (a, b) : (b, a);

	[Fact]
	public void DeformablePlate()
	{
		DeformablePlate p = null;
		World.Load(() =>
		{
			var s = new GameObject("Section");
			s.SetActive(false);
			var ps = s.AddComponent<DeformablePlateSection>();
			ps.meshCollider = s.AddComponent<MeshCollider>();
			ps.body = s.AddComponent<Rigidbody>();
			ps.meshFilter = s.AddComponent<MeshFilter>();
			for (int i = 0; i < 3; i++)
			{
				var a = new GameObject("Point");
				a.transform.parent = s.transform;
				a.AddComponent<AttachmentPoint>().enabled = false;
			}
			var g = new GameObject("Plate");
			g.SetActive(false);
			g.AddComponent<MeshFilter>();
			p = g.AddComponent<DeformablePlate>();
			p.perimeter = new List<Vector3> { new Vector3(-1, 0, -1), new Vector3(1, 0, -1), new Vector3(1, 0, 1), new Vector3(-1, 0, 1) };
			p.PlateSectionPrefab = ps;
			// Inner edges may be up to 0.8 long and perimeter edges up to 0.5, as checked below.
			p.maxEdgeLength = 0.8f;
			p.maxOuterEdgeLength = 0.5f;
			g.SetActive(true);
		});
		Player.Frame();
		var m = p.GetComponent<MeshFilter>().mesh;
		var v = m.vertices;
		var t = m.triangles;
		var secs = p.GetComponentsInChildren<DeformablePlateSection>();
		Assert.Equal(t.Length / 3, secs.Length);
		var edges = new Dictionary<(int, int), List<int>>();
		for (int k = 0; k < secs.Length; k++)
		{
			var x = secs[k].vertices;
			Assert.Equal(t.Skip(k * 3).Take(3), x);
			// Section mass is 50 × the cross-product magnitude, which is twice the triangle area,
			// so 100 per square unit.
			Assert.Equal(Vector3.Cross(v[x[1]] - v[x[0]], v[x[2]] - v[x[0]]).magnitude * 50, secs[k].body.mass, 3);
			var pts = secs[k].GetComponentsInChildren<AttachmentPoint>();
			for (int i = 0; i < 3; i++)
			{
				int a = x[i], b = x[(i + 1) % 3];
				// Attachment point i sits at the midpoint of triangle edge i.
				World.Near(pts[i].transform.localPosition, (v[a] + v[b]) / 2);
				var e = E(a, b);
				if (!edges.ContainsKey(e))
				{
					edges[e] = new List<int>();
				}
				edges[e].Add(k);
			}
		}
		foreach (var e in edges)
		{
			// An edge used by only one triangle lies on the perimeter and must meet the tighter
			// 0.5 limit.
			Assert.True(Vector3.Distance(v[e.Key.Item1], v[e.Key.Item2]) <= (e.Value.Count == 1 ? 0.5f : 0.8f) + 1e-4f);
		}
		var bodies = secs.Select(s => s.body).ToList();
		// Each DeformableJoint maps to the index pair of its two section bodies. Those pairs must
		// be exactly the edges shared by two triangles.
		var joined = secs.SelectMany(s => s.GetComponents<DeformableJoint>()).Select(j => E(bodies.IndexOf(j.GetComponent<Rigidbody>()), bodies.IndexOf(j.connectedBody))).OrderBy(q => q);
		Assert.Equal(edges.Values.Where(l => l.Count == 2).Select(l => E(l[0], l[1])).OrderBy(q => q), joined);
		var d = new Vector3(0, 0.3f, 0);
		secs[0].transform.position += d;
		Player.Frame();
		var w = m.vertices;
		for (int i = 0; i < v.Length; i++)
		{
			// Raising section 0 by 0.3 moves each of its corners by 0.3 divided by the number of
			// triangles that use that vertex. Vertices of other sections stay put.
			float share = secs[0].vertices.Contains(i) ? 1f / t.Count(n => n == i) : 0;
			World.Near(w[i], v[i] + d * share);
		}
	}

	[Fact]
	public void DeformableJointKeepsBendGathersFatigueAndBreaks()
	{
		World.Load();
		var a = new GameObject("A").AddComponent<Rigidbody>();
		var b = new GameObject("B").AddComponent<Rigidbody>();
		var j = a.gameObject.AddComponent<DeformableJoint>();
		j.connectedBody = b;
		b.rotation = Quaternion.Euler(0, 40, 0);
		Player.Run(0.1f);
		// With B turned 40°, the joint holds a 25° target bend and fatigue 25/60. At 100° the
		// joint is destroyed and its ConfigurableJoint removed.
		Assert.Equal(25, Quaternion.Angle(Quaternion.identity, j.joint.targetRotation), 2);
		Assert.Equal(25f / 60, j.fatigue, 3);
		b.rotation = Quaternion.Euler(0, 100, 0);
		Player.Run(0.1f);
		Assert.True(j == null);
		Assert.Null(a.GetComponent<ConfigurableJoint>());
	}

	static AttachmentPoint Point(Transform t, Vector3 p)
	{
		var g = new GameObject("Point");
		g.transform.parent = t;
		g.transform.localPosition = p;
		return g.AddComponent<AttachmentPoint>();
	}

	[Fact]
	public void AttachmentVisuals()
	{
		World.Load();
		var a = new GameObject("A").AddComponent<Rigidbody>().transform;
		var c = new[] { Point(a, Vector3.zero), Point(a, Vector3.right), Point(a, new Vector3(1, 1, 0)), Point(a, Vector3.up) };
		var b = new GameObject("B").AddComponent<Rigidbody>();
		// B's point is 0.01 ahead of A's first point, so that corner is drawn at their midpoint, z
		// 0.005, relative to R at z 1.
		b.position = new Vector3(0, 0, 0.01f);
		Point(b.transform, Vector3.zero);
		var r = new GameObject("R");
		r.SetActive(false);
		r.transform.position = Vector3.forward;
		var rp = r.AddComponent<RenderPlate>();
		rp.meshFilter = r.AddComponent<MeshFilter>();
		rp.attachmentPoints = c;
		var s = new GameObject("S").AddComponent<StretchBetweenAttachmentPoints>();
		s.transform.parent = r.transform;
		s.target1 = c[0];
		s.target2 = c[2];
		// S spans c[0] to c[2]. Its local z scale is that distance divided by intrinsicLength 2.
		s.intrinsicLength = 2;
		var u = new GameObject("U").AddComponent<StretchTowardsAttachmentPoint>();
		u.transform.parent = r.transform;
		u.transform.localPosition = Vector3.up;
		u.target = c[1];
		r.SetActive(true);
		Player.Frame();
		var m = rp.meshFilter.mesh;
		Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, m.triangles);
		var e = new Vector3(0, 0, 0.005f);
		World.Near(m.vertices[0], e - Vector3.forward);
		World.Near(m.vertices[2], new Vector3(1, 1, -1));
		World.Near(s.transform.position, e);
		World.Near(s.transform.forward, (new Vector3(1, 1, 0) - e).normalized);
		Assert.Equal((new Vector3(1, 1, 0) - e).magnitude / 2, s.transform.localScale.z, 4);
		// U faces c[1], and its z scale equals the full distance to it.
		var d = Vector3.right - u.transform.position;
		World.Near(u.transform.forward, d.normalized);
		Assert.Equal(d.magnitude, u.transform.localScale.z, 4);
		// Once the DeformableJoint on B is destroyed, corner 0 follows A's point alone again.
		Object.Destroy(b.GetComponent<DeformableJoint>());
		Player.Run(0.04f);
		World.Near(m.vertices[0], -Vector3.forward);
	}
}
