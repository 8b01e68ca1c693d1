// The start: plays Unity's part for the "game" scene. It builds the scene objects that the player
// controller looks up, calls Awake and Start, runs the frames and turns its arguments into touches.
using System;
using System.Globalization;
using UnityEngine;

public static class Host {
	/// <summary>
	/// Set by each LoadGame to the newly built controller; Frame, Step and Main all act on it, so a
	/// reference kept from an earlier load goes stale after a retry or next stage.
	/// </summary>
	public static CameraRelativeControl player;

	// A box collider centred at (x, y), 10 deep.
	public static Collider Box (string name, float x, float y, float width, float height) {
		var box = new GameObject(name).AddComponent<Collider>();
		box.transform.position = new Vector3(x, y, 0);
		// Depth 10 makes the box span z −5 to 5, which covers the z = 0 plane the player moves in
		// and the GUI rays start from; the stub treats a box as position ± localScale/2.
		box.transform.localScale = new Vector3(width, height, 10);
		return box;
	}

	// Loads the "game" scene afresh: its objects, then Awake and Start.
	public static void LoadGame () {
		// Clearing the scene and the coroutine list lets a retry rebuild without old objects or
		// routines; the null level stops Frame from loading again.
		GameObject.scene.Clear();
		MonoBehaviour.routines.Clear();
		Application.levelToLoad = null;
		var character = new GameObject("Player");
		character.AddComponent<CharacterController>();
		character.AddComponent<Animation>();
		character.AddComponent<AudioSource>();
		player = character.AddComponent<CameraRelativeControl>();
		// Each AudioClip field gets a clip named after the field, so the stub's PlayOneShot prints
		// lines such as "sound se_goal" that tests match.
		foreach (var field in typeof(CameraRelativeControl).GetFields())
			if (field.FieldType == typeof(AudioClip)) field.SetValue(player, new AudioClip { name = field.Name });
		new GameObject("Main Camera").transform.position = new Vector3(0, 3, -10);
		new GameObject("GUICamera").AddComponent<Camera>().transform.position = new Vector3(0, 1000, 0);
		string[] buttons = { "Bt_other", "Bt_next", "Bt_retry", "Bt_return", "Bt_select" };
		// The buttons sit at x 100, 200, … 500 and y 1050, which is 50 above the GUI camera, on
		// layer 10; for example, Bt_next is at (200, 1050).
		for (int i = 0; i < buttons.Length; i++) Box(buttons[i], 100 * (i + 1), 1050, 50, 50).gameObject.layer = 10;
		foreach (var name in new[] { "GameStartText", "GoalText", "Particle_goal", "Sea" }) new GameObject(name);
		new GameObject("LengthText").AddComponent<TextMesh>();
		new GameObject("Mant").AddComponent<Animation>();
		foreach (var name in new[] { "Bg_near", "Bg_long", "Bg_cloud" }) new GameObject(name).AddComponent<Renderer>();
		// Ground1 spans x −20 to 5 with its top at y 0, Ground2 spans x −90 to −30 with its top at
		// y −8, and the goal trigger covers x −61 to −59 and y −8 to 12.
		Box("Ground1", -7.5f, -0.5f, 25, 1);
		Box("Ground2", -60, -8.5f, 60, 1);
		var goal = Box("Goal", -60, 2, 2, 20);
		goal.isTrigger = true;
		goal.gameObject.tag = "goal";
		// Awake runs before Start, and Start runs as a coroutine up to its first WaitForSeconds.
		player.Awake();
		player.StartCoroutine(player.Start());
	}

	// One fixed step; false once the stage select opens.
	public static bool Frame () {
		// The order is physics, then the clock, then due coroutines, then any level asked for
		// during the frame, so a reload never cuts a step short.
		if (player.enabled) player.FixedUpdate();
		Time.time += Time.deltaTime;
		MonoBehaviour.RunDue();
		if (Application.levelToLoad == "game") LoadGame();
		if (Application.levelToLoad != "select") return true;
		Console.WriteLine("the stage-select scene opens");
		return false;
	}

	public static bool Run (float seconds, int touchCount) {
		Input.touchCount = touchCount;
		// The frame count is seconds / 0.02, rounded: 3.5 s gives 175 frames and 0.1 s gives 5.
		for (int i = 0; i < Math.Round(seconds / Time.deltaTime); i++) if (!Frame()) return false;
		return true;
	}

	// Runs one step of the arguments; false once the stage select opens or the step is unknown.
	public static bool Step (string step, string value) {
		// Only touch and wait read a number. The invariant culture parses "0.1" the same in every
		// locale, and a missing or non-numeric value throws here.
		float seconds = step == "touch" || step == "wait" ? float.Parse(value, CultureInfo.InvariantCulture) : 0;
		switch (step) {
		case "touch":
			// Screen point (0, 0) maps to (0, 1000, 0), left of every button, so a touch is never
			// taken as a press.
			Input.mousePosition = Vector3.zero;
			return Run(seconds, 1);
		case "wait":
			return Run(seconds, 0);
		case "tap":
			// Subtracting the GUI camera position makes the ray start at the button's centre, e.g.
			// Bt_next gives (200, 50, 0). scene.Find also returns hidden buttons, which the ray
			// then misses, and an unknown name throws.
			Input.mousePosition = GameObject.scene.Find(g => g.name == value).transform.position - GameObject.Find("GUICamera").transform.position;
			return Run(0.1f, 1) && Run(1, 0);
		case "put":
			var position = player.transform.position;
			// This adds a trigger 1 wide and 10 tall, one unit toward −x from the player; the
			// stub's Move reports it through OnTriggerEnter once a step crosses into it.
			Box(value, position.x - 1, position.y, 1, 10).isTrigger = true;
			return true;
		case "back":
			Input.keyHeld = KeyCode.Escape;
			bool open = Frame();
			Input.keyHeld = KeyCode.None;
			return open;
		}
		// An unknown step prints the usage and ends the run.
		Console.WriteLine("steps: touch S, wait S, tap NAME, put NAME, back");
		return false;
	}

	public static void Main (string[] args) {
		int next = 0;
		// An optional leading stage number is stored before LoadGame so that Awake can read it.
		if (args.Length > 0 && int.TryParse(args[0], out int stage)) {
			PlayerPrefs.SetInt("selectStage", stage);
			next = 1;
		}
		LoadGame();
		bool going = true;
		while (going && next < args.Length) {
			// back takes no value; any other step takes the next argument, or null if none is
			// left.
			string step = args[next++], value = step != "back" && next < args.Length ? args[next++] : null;
			going = Step(step, value);
			var position = player.transform.position;
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "-- {0:0.00} s: x {1:0.0}, y {2:0.0}, {3}",
				Time.time, position.x, position.y, GameObject.Find("LengthText").GetComponent<TextMesh>().text));
		}
	}
}
