/*
 * Tests Health on a unit box carrying a Deformer and a Battery of capacity 100 with maxDeformation
 * 0.5. Deformation lowers health and battery capacity together, and zero health starts the spark
 * effect for a limited time.
 */
using UnityEngine;
using Xunit;

public class HealthTests
{
	static Health Part(float health, out ElectricityEffect e)
	{
		World.Load();
		var s = new GameObject("Sparks");
		e = s.AddComponent<ElectricityEffect>();
		e.lineRenderer = s.AddComponent<LineRenderer>();
		e.generating = false;
		var g = Arena.Box("Part", Vector3.one, Vector3.zero, null);
		g.SetActive(false);
		g.AddComponent<Deformer>();
		g.AddComponent<Battery>().capacity = 100;
		var h = g.GetComponent<Health>();
		h.health = health;
		h.maxDeformation = 0.5f;
		h.lightnings = new[] { e };
		g.SetActive(true);
		Player.Frame();
		return h;
	}

	[Fact]
	public void HealthAndSparks()
	{
		var h = Part(1, out var e);
		var d = h.GetComponent<Deformer>();
		var p = Vector3.up * 0.5f;
		d.DeformEnergy(p, -Vector3.up, 100);
		Player.Frame();
		// Health 0.8 goes with a battery capacity of 80 out of 100.
		Assert.Equal(0.8f, h.health, 4);
		Assert.Equal(80, h.GetComponent<Battery>().currentCapacity, 3);
		Assert.False(e.generating);
		d.DeformEnergy(p, -Vector3.up, 500);
		Player.Run(0.9f);
		Assert.Equal(0, h.health);
		// After reaching zero health the sparks run at 0.9 s and have stopped 0.2 s later. A part
		// that starts at zero sparks at once and stops within one second.
		Assert.True(e.generating);
		Player.Run(0.2f);
		Assert.False(e.generating);
	}

	[Fact]
	public void StartingAtZeroSparks()
	{
		Part(0, out var e);
		Assert.True(e.generating);
		Player.Run(1);
		Assert.False(e.generating);
	}
}
