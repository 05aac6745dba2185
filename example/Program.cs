// The host's part: builds the arena scene as the game's scene would hold it and runs it through the stand-in's frames.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Arena
{
	public static void Main(string[] args)
	{
		// The run length comes from the first argument, 3 seconds if none is given;
		// InvariantCulture makes "2.5" parse the same under any machine locale, and text that is
		// not a number throws.
		float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 3;
		// The second argument is the value held on the Vertical axis for the whole run, 1 by
		// default; it reaches the motor through the Drive mixer channel wired up in Build.
		float drive = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 1;
		SceneManager.builders["Arena"] = Build;
		// LoadScene only records the request; the old scene is torn down and Build runs at the end
		// of the next Player.Frame, so that frame must come before the lookup below, which would
		// otherwise find no BotStatusText.
		SceneManager.LoadScene("Arena");
		Player.Frame();
		string status = "";
		// The listener keeps only the latest status text, so each printout shows whatever the
		// board last reported during that second.
		UnityEngine.Object.FindObjectOfType<BotStatusText>().statusTextEvent.AddListener(text => status = text);
		Input.SetAxis("Vertical", drive);
		// One pass per whole second with the last pass cut short: for 2.5 seconds the runs last 1,
		// 1 and 0.5 seconds, and three blocks are printed.
		for (float t = 0; t < seconds; t++)
		{
			Player.Run(Math.Min(1, seconds - t));
			Console.WriteLine("[" + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + " s]\n" + status + "\n");
		}
	}

	public static void Build()
	{
		var bot = new GameObject("Bot");
		// The bot stays inactive while its parts are added, so their components are woken once, by
		// SetActive below, after every field such as mixerChannels has been filled in.
		bot.SetActive(false);
		bot.transform.position = new Vector3(0, 0.5f, 0);
		bot.AddComponent<DeformOnCollide>();
		bot.AddComponent<IgnoreAlreadyOverlappingDeformers>();
		var chassis = Part("Chassis", new Vector3(1, 0.2f, 1.2f), Vector3.zero, bot.transform);
		var board = Part("Control board", new Vector3(0.4f, 0.1f, 0.4f), new Vector3(0, 0.15f, -0.2f), bot.transform);
		board.tag = "ControlBoard";
		var controller = board.AddComponent<BotController>();
		board.AddComponent<BotStatusText>().controlBoard = controller;
		Part("Battery", new Vector3(0.6f, 0.2f, 0.2f), new Vector3(0, 0, 0.7f), bot.transform).AddComponent<Battery>().capacity = 5000;
		var motorPart = Part("Motor", new Vector3(0.2f, 0.2f, 0.2f), new Vector3(0.6f, 0, 0), bot.transform);
		foreach (var point in new[] { new Vector3(0, 0.1f, -0.2f), new Vector3(0, 0, 0.6f), new Vector3(0.5f, 0, 0) })
		{
			var connector = new GameObject("Connector");
			connector.transform.parent = bot.transform;
			connector.transform.localPosition = point;
			connector.AddComponent<Connector>();
		}

		var wheelSystem = new GameObject("Wheel");
		wheelSystem.SetActive(false);
		// The wheel is its own hierarchy, outside the bot; at x 1.05 it lies beyond the motor box,
		// which spans x 0.5 to 0.7.
		wheelSystem.transform.position = new Vector3(1.05f, 0.5f, 0);
		wheelSystem.AddComponent<DeformerSystem>();
		var wheel = new GameObject("Tyre");
		wheel.transform.parent = wheelSystem.transform;
		var tyre = wheel.AddComponent<CapsuleCollider>();
		// Direction 0 lays the capsule along x, the same line as the hinge axis, so the tyre spins
		// about that axis.
		tyre.direction = 0;
		tyre.radius = 0.3f;
		tyre.height = 0.6f;

		var hinge = motorPart.AddComponent<DeformerHingeJoint>();
		hinge.connectedDeformer = wheel.AddComponent<Deformer>();
		// The anchor is in the motor part's local space: 0.1 along x puts it on the motor box's
		// outer face, at x 0.7.
		hinge.anchor = new Vector3(0.1f, 0, 0);
		hinge.axis = Vector3.right;
		hinge.useMotor = true;
		var motor = motorPart.AddComponent<ElectricMotor>();
		motorPart.AddComponent<AudioSource>();
		controller.mixerChannels = new[] { new BotController.MixerChannel { name = "Drive", axes = new[] { new BotController.InputAxis { axis = "Vertical" } }, motors = new[] { motor } } };
		bot.SetActive(true);
		wheelSystem.SetActive(true);
		// Bot and wheel start with the same velocity, 3 along z, heading for the wall at z 3 with
		// the hammer at z 1.5 in between.
		bot.GetComponent<Rigidbody>().velocity = wheelSystem.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 3);

		Box("Wall", new Vector3(4, 2, 0.2f), new Vector3(0, 0.5f, 3), null);
		var hammer = Box("Hammer", new Vector3(2, 2, 0.5f), new Vector3(0, 0.5f, 1.5f), null);
		// A trigger collider on a kinematic body: other bodies pass through the hammer instead of
		// bouncing off it.
		hammer.GetComponent<MeshCollider>().isTrigger = true;
		hammer.AddComponent<Rigidbody>().isKinematic = true;
		var hammerJoint = hammer.AddComponent<HingeJoint>();
		hammerJoint.axis = Vector3.right;
		hammerJoint.motor = new JointMotor { targetVelocity = 300, force = 1000 };
		hammerJoint.useMotor = true;
		hammer.AddComponent<ArenaHammer>().joint = hammerJoint;

		var camera = new GameObject("Camera");
		camera.transform.position = new Vector3(0, 5, -8);
		camera.AddComponent<Camera>();
		camera.AddComponent<OverviewCamera>();
		var controls = new GameObject("Controls");
		controls.AddComponent<QuitGame>().key = KeyCode.Escape;
		controls.AddComponent<ReloadScene>().key = KeyCode.R;
	}

	/// <summary>
	/// Bot parts get a Deformer on top of the box; the wall and hammer, made with Box alone, do
	/// not.
	/// </summary>
	static GameObject Part(string name, Vector3 size, Vector3 position, Transform bot)
	{
		var part = Box(name, size, position, bot);
		part.AddComponent<Deformer>();
		return part;
	}

	/// <summary>
	/// One mesh is shared by the filter and the collider; position is local to parent, or in world
	/// space when parent is null.
	/// </summary>
	public static GameObject Box(string name, Vector3 size, Vector3 position, Transform parent)
	{
		var box = new GameObject(name);
		box.transform.parent = parent;
		box.transform.localPosition = position;
		var mesh = BoxMesh(size);
		box.AddComponent<MeshFilter>().sharedMesh = mesh;
		box.AddComponent<MeshCollider>().sharedMesh = mesh;
		return box;
	}

	public static Mesh BoxMesh(Vector3 size)
	{
		var vertices = new Vector3[8];
		for (int i = 0; i < 8; i++)
		{
			// Bits 0, 1 and 2 of i pick the sign on x, y and z: i = 5 (binary 101) gives (+x, -y,
			// +z) times half the size.
			vertices[i] = Vector3.Scale(size / 2, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1));
		}
		// Twelve triangles, two for each of the six faces, each face using the four corners that
		// share one fixed bit.
		var mesh = new Mesh { vertices = vertices, triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 } };
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return mesh;
	}
}
