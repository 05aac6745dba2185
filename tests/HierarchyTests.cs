/*
 * Tests deep parent-change notifications and DeformaNode grouping. A handler added with
 * AddOnDeepParentChanged receives the old parent, the new parent, and how many levels above the
 * component the change happened. Removing the handler leaves no DeepParentChangedListener on any
 * transform. Connected DeformaNodes share a root: an unparented node with the others as its
 * children. Disconnect, or destroying a node, splits the group.
 */
using System.Collections.Generic;
using Deforma;
using UnityEngine;
using Xunit;

public class HierarchyTests
{
	[Fact]
	public void DeepParentChanges()
	{
		World.Load();
		var g = new GameObject("G").transform;
		var p = new GameObject("P").transform;
		var c = new GameObject("C").transform;
		var x = new GameObject("X").transform;
		p.parent = g;
		c.parent = p;
		var s = c.gameObject.AddComponent<QuitGame>();
		var log = new List<(Transform, Transform, int)>();
		DeepParentChangedListener.Handler h = (o, n, l) => log.Add((o, n, l));
		s.AddOnDeepParentChanged(h);
		// c moves to x and back, both at level 0. Then its grandparent g gets a parent, at level
		// 2.
		c.parent = x;
		c.parent = p;
		g.parent = x;
		Assert.Contains((p, x, 0), log);
		Assert.Contains((x, p, 0), log);
		Assert.Contains((null, x, 2), log);
		s.RemoveOnDeepParentChanged(h);
		foreach (var t in new[] { g, p, c, x })
		{
			Assert.Null(t.GetComponent<DeepParentChangedListener>());
		}
	}

	[Fact]
	public void MovingAnAncestorGivesEachHandlerOneEventAtItsLevel()
	{
		World.Load();
		Transform t = null;
		foreach (var name in new[] { "Robot", "Torso", "Shoulder", "Arm", "Hand" })
		{
			var n = new GameObject(name).transform;
			n.parent = t;
			t = n;
		}
		var log = new List<(string, Transform, Transform, int)>();
		foreach (var s in new[] { t.gameObject.AddComponent<QuitGame>(), t.parent.gameObject.AddComponent<QuitGame>() })
		{
			s.AddOnDeepParentChanged((o, n, l) => log.Add((s.name, o, n, l)));
		}
		var shoulder = t.parent.parent;
		var torso = shoulder.parent;
		var bench = new GameObject("Bench").transform;
		shoulder.parent = bench;
		// Moving Shoulder reaches Hand at level 2 and Arm at level 1, exactly one entry each, with
		// Torso as the old parent and Bench as the new one.
		Assert.Equal(2, log.Count);
		Assert.Contains(("Hand", torso, bench, 2), log);
		Assert.Contains(("Arm", torso, bench, 1), log);
	}

	/// <summary>
	/// Three nodes are linked in a chain N0–N1–N2 and activated only after every link is set.
	/// </summary>
	static DeformaNode[] Chain()
	{
		World.Load();
		var n = new DeformaNode[3];
		for (int i = 0; i < 3; i++)
		{
			var g = new GameObject("N" + i);
			g.SetActive(false);
			n[i] = g.AddComponent<DeformaNode>();
			if (i > 0)
			{
				n[i - 1].connectedNodes.Add(n[i]);
			}
		}
		foreach (var m in n)
		{
			m.gameObject.SetActive(true);
		}
		return n;
	}

	static void Group(DeformaNode r, params DeformaNode[] m)
	{
		Assert.Null(r.transform.parent);
		Assert.Same(r, r.root);
		foreach (var k in m)
		{
			Assert.Same(r, k.root);
			Assert.Same(r.transform, k.transform.parent);
		}
	}

	[Fact]
	public void NodeGroups()
	{
		var n = Chain();
		Group(n[0], n[1], n[2]);
		var d = new GameObject("D").AddComponent<DeformaNode>();
		// Connecting a new node to the end of the chain adds it to N0's group.
		n[2].Connect(d);
		Group(n[0], n[1], n[2], d);
	}

	[Fact]
	public void UnlinkingOrDestroyingSplitsGroups()
	{
		var n = Chain();
		n[1].Disconnect(n[0]);
		Group(n[0]);
		Group(n[1], n[2]);
		n = Chain();
		// Destroying the middle node splits N0 and N2 into separate roots after one frame.
		Object.Destroy(n[1].gameObject);
		Player.Frame();
		Group(n[0]);
		Group(n[2]);
	}
}
