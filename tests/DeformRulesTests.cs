/*
 * Checks how collision energy is split by hardness. Bot a (hardness 100) drives at 4 m/s into bot
 * b (300). Bot c (1000) hits an infinitely hard, bouncy wall at 9 m/s.
 */
using UnityEngine;
using Xunit;

public class DeformRulesTests
{
	static Deformer Bot(Vector3 p, float hardness)
	{
		var s = new GameObject("Bot");
		s.SetActive(false);
		s.transform.position = p;
		s.AddComponent<DeformOnCollide>();
		s.AddComponent<DeformerSystem>();
		var d = Arena.Box("Part", Vector3.one * 0.5f, Vector3.zero, s.transform).AddComponent<Deformer>();
		d.hardness = hardness;
		s.SetActive(true);
		return d;
	}

	[Fact]
	public void EnergyIsSharedByHardness()
	{
		World.Load();
		Deformer a = Bot(Vector3.zero, 100), b = Bot(Vector3.forward, 300), c = Bot(Vector3.right * 5, 1000);
		var w = Arena.Box("Wall", new Vector3(4, 2, 0.2f), new Vector3(5, 0, 1), null);
		w.AddComponent<NonDeformer>().hardness = Mathf.Infinity;
		w.GetComponent<MeshCollider>().sharedMaterial = new PhysicMaterial { bounciness = 0.5f, bounceCombine = PhysicMaterialCombine.Maximum };
		Player.Frame();
		a.system.body.velocity = new Vector3(0, 0, 4);
		c.system.body.velocity = new Vector3(0, 0, 9);
		Player.Run(0.5f);
		// a takes 12 and b takes 4, a 3:1 split that is the inverse of their 100:300 hardness. c
		// takes all 18, because the wall's hardness is infinite.
		Assert.Equal(12, a.totalEnergyApplied, 3);
		Assert.Equal(4, b.totalEnergyApplied, 3);
		Assert.Equal(18, c.totalEnergyApplied, 3);
	}
}
