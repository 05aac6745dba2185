/*
 * Tests two LineRenderer effects. Effect creates an inactive object with a LineRenderer and the
 * effect component, and assigns the renderer to the component's public lineRenderer field by
 * reflection. Line reads back every current position.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class EffectTests
{
	static T Effect<T>() where T : MonoBehaviour
	{
		World.Load();
		var g = new GameObject("Effect");
		g.SetActive(false);
		var l = g.AddComponent<LineRenderer>();
		var e = g.AddComponent<T>();
		typeof(T).GetField("lineRenderer").SetValue(e, l);
		return e;
	}

	static Vector3[] Line(Component c) => Enumerable.Range(0, c.GetComponent<LineRenderer>().positionCount).Select(c.GetComponent<LineRenderer>().GetPosition).ToArray();

	[Fact]
	public void Lightning()
	{
		var e = Effect<Lightning>();
		e.sectionsPerArc = 4;
		e.arcs = 3;
		e.size = 2;
		e.gameObject.SetActive(true);
		for (int i = 0; i < 9; i++)
		{
			var a = Line(e);
			Player.Frame();
			var b = Line(e);
			// Lightning redraws only on every fourth frame (i = 0, 4, 8).
			Assert.Equal(i % 4 == 0, !a.SequenceEqual(b));
			if (i == 4)
			{
				// Three arcs of four sections give 3 × 4 + 1 = 13 points, and the last lies at
				// radius size 2.
				Assert.Equal(13, b.Length);
				Assert.Equal(2, b[12].magnitude, 4);
				e.lineRenderer.loop = true;
			}
		}
		var p = Line(e);
		// Once loop is set, the next redraw gives 16 points, with every fourth point at radius 2.
		Assert.Equal(16, p.Length);
		for (int i = 0; i < 16; i += 4)
		{
			Assert.Equal(2, p[i].magnitude, 4);
		}
	}

	[Fact]
	public void Electricity()
	{
		var e = Effect<ElectricityEffect>();
		e.numPositions = 20;
		e.stepsPerFrame = 5;
		e.boundaryRadius = 0.3f;
		e.gameObject.SetActive(true);
		e.Generate(0.5f);
		Player.Frame();
		for (int i = 0; i < 30; i++)
		{
			var a = Line(e);
			Player.Frame();
			var b = Line(e);
			for (int k = 1; k < 20; k++)
			{
				// Each point lies within boundaryRadius 0.3, or else its mirror through the
				// previous point lies outside it.
				Assert.True(b[k].magnitude <= 0.3001f || (2 * b[k - 1] - b[k]).magnitude > 0.2999f);
				// Each frame the line shifts by stepsPerFrame 5. Point k takes the old point k +
				// 5, and the last five points each extend 0.1 past the one before. From frame 24
				// on they no longer extend, and generation has stopped by the end.
				Assert.Equal(0, Vector3.Distance(k < 15 ? a[k + 5] : b[k - 1] + (b[k] - b[k - 1]).normalized * (i < 24 ? 0.1f : 0), b[k]), 4);
			}
		}
		Assert.False(e.generating);
	}
}
