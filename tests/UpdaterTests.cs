/*
 * Checks Updater's shared instance, priority-ordered callbacks and the point in each fixed step
 * where late callbacks run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class UpdaterTests
{
	[Fact]
	public void PrioritizedUpdates()
	{
		World.Load();
		var updater = Updater.Instance;
		Assert.Same(updater, Updater.Instance);
		var log = new List<string>();
		Action low = () => log.Add("low"), high = () => log.Add("high"), throws = () => throw new InvalidOperationException();
		Action once = null;
		once = () => { log.Add("once"); updater.OnUpdate.Remove(once); };
		updater.OnUpdate.Add(5, high);
		updater.OnUpdate.Add(-5, throws);
		updater.OnUpdate.Add(once);
		updater.OnUpdate.Add(-1, low);
		Player.Frame();
		Player.Frame();
		updater.OnUpdate.Remove(high);
		updater.OnUpdate.Remove(low);
		updater.OnUpdate.Remove(throws);
		// Lower priorities run first: throws (-5), low (-1), once, high (5); the throwing callback
		// does not stop the rest, and once removes itself after frame one.
		Assert.Equal(new[] { "low", "once", "high", "low", "high" }, log);
	}

	[Fact]
	public void LateFixedUpdateRunsAfterThePhysicsStep()
	{
		World.Load();
		var body = new GameObject("Body").AddComponent<Rigidbody>();
		body.velocity = Vector3.up;
		var seen = new List<float>();
		Action fixedStep = () => seen.Add(body.position.y), lateFixedStep = () => seen.Add(body.position.y);
		Updater.Instance.OnFixedUpdate.Add(fixedStep);
		Updater.Instance.OnLateFixedUpdate.Add(lateFixedStep);
		Player.Frame();
		Updater.Instance.OnFixedUpdate.Remove(fixedStep);
		Updater.Instance.OnLateFixedUpdate.Remove(lateFixedStep);
		Assert.Equal(0, seen[0], 4);
		// Rising at 1 unit per second, the body reads 0 before the physics step and 0.02 after it.
		Assert.Equal(0.02f, seen[1], 4);
	}
}
