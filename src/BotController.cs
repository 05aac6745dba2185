/*
 * On each physics step while health is positive, finds the deformer systems that are joint-linked
 * to its own and drops batteries outside them. It then turns each channel's summed input axes into
 * torque and throttle for that channel's motors. Energy drains by each motor's power draw and
 * shrinks in proportion when capacity is lost. A curve maps the used share of the starting
 * capacity to a voltage scale. Without health or energy, all motor torque is zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Health))]
public class BotController : MonoBehaviour {
	[Serializable]
	public struct InputAxis {
		public string axis;
		public bool inverted;

		/// <summary>
		/// Reads the raw axis; the inverted flag is applied by the caller in FixedUpdate.
		/// </summary>
		public float GetValue() {
			return Input.GetAxis(axis);
		}
	}

	[Serializable]
	public struct MixerChannel {
		public string name;
		public InputAxis[] axes;
		public ElectricMotor[] motors;
	}

	public AnimationCurve batteryVoltageCurve = new AnimationCurve(
		new Keyframe(0, 1.1f, 0, -0.5f),
		new Keyframe(0.5f, 1, 0, 0),
		new Keyframe(1, 0, -5, 0)
	);

	public bool infinitePower;
	public MixerChannel[] mixerChannels;

	[NonSerialized]
	public List<Battery> batteries;
	public List<Battery> connectedBatteries; // Batteries actively plugged into this controller
	private Deformer deformer;
	[NonSerialized]
	public Health health;

	public float totalEnergy;

	[ReadOnly]
	public float initialCapacity;
	[ReadOnly]
	public float currentCapacity;
	[ReadOnly]
	public float normalizedVoltage;

	// Use this for initialization
	void Start() {
		deformer = GetComponentInParent<Deformer>();
		batteries = new List<Battery>(GetComponentInParent<DeformerSystem>().GetComponentsInChildren<Battery>());
		connectedBatteries = new List<Battery>(batteries);
		health = GetComponent<Health>();
		totalEnergy = currentCapacity = initialCapacity = batteries.Sum(b => b.capacity);
	}

	void FixedUpdate() {
		if (health.health > 0) {
			HashSet<DeformerSystem> connectedSystems = new HashSet<DeformerSystem>();
			FindConnectedSystems(connectedSystems, deformer.system);
			// Removes destroyed batteries and those in systems no longer reachable; nothing here
			// adds them back.
			connectedBatteries.RemoveAll(b => !b || !connectedSystems.Contains(b.GetComponentInParent<Deformer>().system));
			float totalCurrentCapacity = connectedBatteries.Sum(b => b.currentCapacity);
			if (totalCurrentCapacity < currentCapacity) {
				// Keeps the charge fraction: for example, 80 energy of 100 capacity, falling to 50
				// capacity, leaves 40 energy.
				totalEnergy = totalEnergy / currentCapacity * totalCurrentCapacity;
				currentCapacity = totalCurrentCapacity;
			}

			if (totalEnergy > 0 || infinitePower) {
				if (infinitePower) {
					normalizedVoltage = 1;
				} else {
					normalizedVoltage = batteryVoltageCurve.Evaluate(1 - totalEnergy / initialCapacity);
				}
				foreach (var channel in mixerChannels) {
					float totalAxisInput = Mathf.Clamp(channel.axes.Sum(a => a.GetValue() * (a.inverted ? -1 : 1)), -1, 1);
					foreach (var motor in channel.motors) {
						// A motor whose joint is gone or unreachable gets zero torque but is still
						// given a throttle.
						motor.normalizedTorque = motor.joint && connectedSystems.Contains(motor.joint.system) ? normalizedVoltage : 0;
						motor.targetThrottle = totalAxisInput;
						if (motor.torqueBasedControl) {
							// Torque mode: the input size scales torque and only its sign sets
							// throttle. For example, input -0.3 gives 0.3 of the voltage torque at
							// throttle -1.
							motor.normalizedTorque *= Mathf.Abs(totalAxisInput);
							motor.targetThrottle = Mathf.Sign(totalAxisInput);
						}
						totalEnergy -= motor.PowerDraw() * Time.fixedDeltaTime;
					}
				}
			} else {
				foreach (var channel in mixerChannels) {
					foreach (var motor in channel.motors) {
						motor.normalizedTorque = 0;
					}
				}
			}
		} else {
			foreach (var channel in mixerChannels) {
				foreach (var motor in channel.motors) {
					motor.normalizedTorque = 0;
				}
			}
		}
	}

	void FindConnectedSystems(HashSet<DeformerSystem> connectedSystems, DeformerSystem system) {
		// Add returns false for a system already visited, which stops the recursion on joint
		// cycles.
		if (connectedSystems.Add(system)) {
			foreach (var j in system.joints) {
				FindConnectedSystems(connectedSystems, j.system == system ? j.connectedSystem : j.system);
			}
		}
	}
}
