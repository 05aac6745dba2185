/*
 * Tests the bot controller in the built arena: input axes mixed into motor throttle, hinge motor
 * settings, battery energy and health, motor sound, and the status text. Bot loads the arena, runs
 * one frame and returns the controller together with the first motor of its first mixer channel.
 * Cut destroys one Connector under the bot's parent and runs 0.06 s. Each test resets any axis it
 * sets back to zero.
 */
using UnityEngine;
using Xunit;

public class BotTests
{
	static BotController Bot(out ElectricMotor m)
	{
		World.Load(Arena.Build);
		Player.Frame();
		var c = Object.FindObjectOfType<BotController>();
		m = c.mixerChannels[0].motors[0];
		return c;
	}

	static void Cut(BotController c, int i)
	{
		// The index follows GetComponentsInChildren order; the tests below show that index 1
		// disconnects the battery and index 2 leaves this motor without torque.
		Object.Destroy(c.transform.parent.GetComponentsInChildren<Connector>()[i]);
		Player.Run(0.06f);
	}

	[Fact]
	public void DrivingABot()
	{
		var c = Bot(out var m);
		Input.SetAxis("Vertical", 0.5f);
		Player.Run(0.2f);
		Input.SetAxis("Vertical", 0);
		var j = m.joint.joint;
		// Half throttle gives targetVelocity 600, half of the 1200 deg/s used in the power and
		// pitch tests. Force is 40 × normalizedTorque, and normalizedTorque follows
		// normalizedVoltage, which is above 1 here.
		Assert.Equal(0.5f, m.targetThrottle);
		Assert.True(c.normalizedVoltage > 1);
		Assert.Equal(c.normalizedVoltage, m.normalizedTorque);
		Assert.Equal(600, j.motor.targetVelocity, 3);
		Assert.Equal(40 * m.normalizedTorque, j.motor.force, 3);
		// Driving for 0.2 s must use more than 100 units of energy.
		Assert.True(c.totalEnergy < c.initialCapacity - 100);
	}

	[Fact]
	public void PowerDrawUsesPrincipalInertiaAndLimits()
	{
		Bot(out var m);
		Rigidbody a = m.joint.system.body, b = m.joint.connectedSystem.body;
		// Both bodies start at rest, so the full change to 1200 deg/s counts toward the power
		// draw.
		a.angularVelocity = b.angularVelocity = Vector3.zero;
		a.inertiaTensor = new Vector3(1, 4, 9);
		a.inertiaTensorRotation = Quaternion.AngleAxis(120, Vector3.one);
		b.inertiaTensor = Vector3.one * 9;
		b.inertiaTensorRotation = Quaternion.identity;
		m.targetThrottle = m.normalizedTorque = 1;
		m.maxTorque = 1e5f;
		float w = 1200 * Mathf.Deg2Rad;
		// The expected draw is w × 4.5 / 0.02 × w, that is the torque needed to reach w within one
		// 0.02 s step, times w. The value 4.5 equals 9·9/(9+9), and a's moments are 1, 4 and 9
		// only after the tensor rotation is applied.
		Assert.Equal(w * 4.5f / 0.02f * w, m.PowerDraw(), 0);
		var j = m.joint.joint;
		j.useLimits = true;
		j.limits = new JointLimits { min = -10, max = 10 };
		// With ±10° limits, the reachable speed is the angle remaining up to 10°, covered in one
		// 0.02 s step and converted to radians. This replaces the first w in the formula.
		Assert.Equal((10 - j.angle) / 0.02f * Mathf.Deg2Rad * 4.5f / 0.02f * w, m.PowerDraw(), 0);
	}

	[Fact]
	public void AxesMixAndTorqueBasedControl()
	{
		var c = Bot(out var m);
		// Vertical 0.5 plus inverted Horizontal 0.8 gives 0.5 − 0.8 = −0.3. With Horizontal at −1
		// the sum 1.5 is clamped to 1.
		c.mixerChannels[0].axes = new[] { new BotController.InputAxis { axis = "Vertical" }, new BotController.InputAxis { axis = "Horizontal", inverted = true } };
		Input.SetAxis("Vertical", 0.5f);
		Input.SetAxis("Horizontal", 0.8f);
		Player.Frame();
		var t = m.targetThrottle;
		Input.SetAxis("Horizontal", -1);
		Player.Frame();
		var u = m.targetThrottle;
		m.torqueBasedControl = true;
		Input.SetAxis("Horizontal", 0.8f);
		Player.Frame();
		Input.SetAxis("Vertical", 0);
		Input.SetAxis("Horizontal", 0);
		Assert.Equal(-0.3f, t, 4);
		Assert.Equal(1, u);
		Assert.Equal(-1, m.targetThrottle);
		// In torque mode the throttle becomes the sign of the mix (−1), and its magnitude 0.3
		// scales the torque: 0.3 × normalizedVoltage.
		Assert.Equal(0.3f * c.normalizedVoltage, m.normalizedTorque, 4);
	}

	[Fact]
	public void EnergyAndControlBoard()
	{
		var c = Bot(out var m);
		// A battery deformed halfway leaves half of initialCapacity.
		Object.FindObjectOfType<Battery>().GetComponent<Deformer>().totalDeformation = 0.5f;
		Player.Run(0.04f);
		Assert.Equal(c.initialCapacity / 2, c.totalEnergy, 0);
		// No energy means no torque until infinitePower is set. Fully deforming the controller's
		// own Deformer then zeroes the torque again.
		c.totalEnergy = 0;
		Player.Frame();
		Assert.Equal(0, m.normalizedTorque);
		c.infinitePower = true;
		Player.Frame();
		Assert.Equal(1, m.normalizedTorque);
		c.GetComponent<Deformer>().totalDeformation = 1;
		Player.Run(0.04f);
		Assert.Equal(0, m.normalizedTorque);
	}

	[Fact]
	public void MotorHealthSoundAndCutOff()
	{
		var c = Bot(out var m);
		var a = m.GetComponent<AudioSource>();
		m.GetComponent<Deformer>().totalDeformation = 0.5f;
		// The connected body spins at 6 rad/s, so pitch is 6 × 57.2958 / 1200 ≈ 0.286, and volume
		// is pitch × 2 × 0.0048.
		m.joint.connectedSystem.body.angularVelocity = new Vector3(-6, 0, 0);
		Input.SetAxis("Vertical", 1);
		Player.Run(0.4f);
		Input.SetAxis("Vertical", 0);
		var w = 6 * Mathf.Rad2Deg / 1200;
		Assert.Equal(600, m.joint.joint.motor.targetVelocity, 3);
		Assert.Equal(w, a.pitch, 3);
		Assert.Equal(w * 2 * 0.0048f, a.volume, 5);
		Cut(c, 2);
		// After connector 2 is cut, the controller still has voltage, but this motor gets no
		// torque.
		Assert.True(c.normalizedVoltage > 0);
		Assert.Equal(0, m.normalizedTorque);
	}

	[Fact]
	public void StatusText()
	{
		var c = Bot(out var m);
		string s = null;
		c.GetComponent<BotStatusText>().statusTextEvent.AddListener(t => s = t);
		Player.Frame();
		Assert.Equal("Total battery charge: 100%\nBattery health: 100%\nControl board health: 100%", s);
		Cut(c, 1);
		// Once connector 1 is cut, the battery reads Disconnected and the total charge reads 0%.
		Assert.Equal("Total battery charge: 0%\nBattery health: Disconnected\nControl board health: 100%", s);
	}
}
