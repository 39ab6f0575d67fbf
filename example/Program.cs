/*
 * Builds a fixed scene for the game scripts and drives it from typed console commands, taking the
 * place of both the editor and the player. build resets the engine, creates every object that
 * Setup and the other scripts refer to, and runs one frame so the scripts on active objects get
 * their Start. It must run before command or screen, because both read the static setup and
 * background that it fills. command turns a line into a tap, a run of frames or a call on setup.
 * screen then reports the state as one line of fields joined by " | ", which the tests pick apart
 * by position and text.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does the host's part: lays out the scene the editor would hold, runs frames at 60 a second and
/// turns typed commands into taps and button clicks, printing a line of what the screen shows.
/// </summary>
public static class Program {
	/// <summary>
	/// One frame in seconds; wait S runs S × 60 of these, so wait 0.5 is 30 frames.
	/// </summary>
	const float frameTime = 1 / 60f;
	/// <summary>
	/// Names of ogonek's child frames; build leaves only open active, and screen reports the first
	/// active one in this order.
	/// </summary>
	static readonly string[] frames = { "open", "snap", "walk1", "walk2", "walk3", "hit", "dead" };
	public static Setup setup;
	public static ParticleSystem background;

	static GameObject make (string name, float y = 0, bool active = true) {
		GameObject made = new GameObject(name);
		made.transform.position = new Vector3(0, y, 0);
		made.SetActive(active);
		return made;
	}
	/// <summary>
	/// Colliders are always one unit tall and only the width varies, so the floor's 100 spans x
	/// from -50 to 50.
	/// </summary>
	static void collide (GameObject body, float width, bool trigger) {
		Collider2D collider = body.AddComponent<Collider2D>();
		collider.size = new Vector2(width, 1);
		collider.isTrigger = trigger;
	}
	/// <summary>
	/// Each pooled drop starts hidden, with a body and a one-unit collider, tagged with the pool's
	/// name; the trigger flag makes treats triggers and hazards solid.
	/// </summary>
	static GameObject[] pool (string name, int count, bool trigger) {
		return Enumerable.Range(0, count).Select(n => {
			GameObject drop = make(name, 0, false);
			drop.tag = name;
			drop.AddComponent<Rigidbody2D>();
			collide(drop, 1, trigger);
			return drop;
		}).ToArray();
	}
	static GameObject[] flying (string name, int count) {
		return Enumerable.Range(0, count).Select(n => make(name, 0, false).AddComponent<randomFly>().gameObject).ToArray();
	}
	static Text text (string name) => make(name).AddComponent<Text>();

	/// <summary>Lays out a fresh scene and runs its first frame, which starts the scripts.</summary>
	public static void build () {
		// newScene also clears PlayerPrefs and game time, so each build starts with no stored best
		// score.
		Engine.newScene();
		Screen.width = 800;
		Screen.height = 480;
		GameObject camera = make("camera");
		// With a height of 480 and an orthographic size of 5, the view is 10 units tall at 48
		// pixels per unit, and 10 × 800 / 480 ≈ 16.67 units wide.
		camera.AddComponent<Camera>().orthographicSize = 5;
		AudioSource music = camera.AddComponent<AudioSource>();
		music.clip = new AudioClip("music");
		music.loop = true;
		music.Play();

		GameObject controller = make("controller");
		controller.AddComponent<AudioSource>();
		setup = controller.AddComponent<Setup>();
		setup.swallowClip = new AudioClip("swallow");
		setup.hitClip = new AudioClip("hit");
		setup.walkClip = new AudioClip("walk");
		setup.spots = Enumerable.Range(0, 4).Select(n => make("spot", 4.5f)).ToArray();
		foreach (GameObject spot in setup.spots) spot.AddComponent<Renderer>().bounds.size = new Vector3(2.5f, 1, 0);

		setup.ogonek = make("ogonek", -3.5f);
		setup.ogonek.AddComponent<Renderer>().bounds.size = new Vector3(2, 2, 0);
		foreach (string frame in frames) make(frame, 0, frame == "open").transform.SetParent(setup.ogonek.transform);
		// A solid collider two units wide: treats, being triggers, reach it through trigger
		// contacts, and hazards reach it through collisions.
		collide(setup.ogonek, 2, false);
		KillDrops mouth = setup.ogonek.AddComponent<KillDrops>();
		mouth.isMouth = true;
		mouth.scriptObject = controller;
		setup.target = make("target", -4.6f);
		GameObject floor = make("floor", -7);
		collide(floor, 100, true);
		floor.AddComponent<KillDrops>().scriptObject = controller;

		setup.paczki = pool("paczek", setup.spots.Length, true);
		setup.hazards = pool("hazard", setup.spots.Length, false);
		setup.crumbs = flying("crumb", 6);
		setup.stars = flying("star", 4);
		setup.crowns = Enumerable.Range(0, 3).Select(n => make("crown", 4.7f)).ToArray();

		setup.title = make("title", 2);
		throb pulse = setup.title.AddComponent<throb>();
		pulse.maxMultiplier = 0.2f;
		pulse.minMultiplier = 0.1f;
		pulse.speed = 3;
		setup.playButton = make("play");
		setup.scoreText = text("score");
		setup.endScore = text("end score");
		setup.endScreen = make("end screen");
		setup.newBest = make("new best");
		setup.soundOptions = make("sound options");
		setup.muteMusic = make("mute music");
		setup.musicMuted = make("music muted", 0, false);
		setup.muteSound = make("mute sound");
		setup.soundMuted = make("sound muted", 0, false);
		background = make("background").AddComponent<ParticleSystem>();
		background.gameObject.AddComponent<ResizeToFill>();
		// This first frame starts the scripts on active objects before any command runs, with
		// nothing tapped.
		Engine.frame(frameTime);
	}

	/// <summary>Carries out one typed command; returns the screen line, or the commands for an unknown one.</summary>
	public static string command (string line) {
		// Empty entries are dropped, so the join below matches "music   off" as "music off".
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		float number = 0;
		// numbered needs exactly two words, the second a number in invariant form, so "tap 1,5"
		// and "tap 3 4" both fall through to the command list.
		bool numbered = words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out number);
		switch (string.Join(" ", words)) {
		case "play": setup.playFunction(); break;
		case "music off": setup.stopTheMusic(true); break;
		case "music on": setup.stopTheMusic(false); break;
		case "sound off": setup.stopTheSounds(true); break;
		case "sound on": setup.stopTheSounds(false); break;
		case "scores": setup.scoresFunction(); break;
		default:
			if (numbered && words[0] == "tap") {
				Engine.frame(frameTime, new Vector3(number, 0, 0));
			} else if (numbered && words[0] == "wait") {
				// Runs Math.Round(S × 60) frames: wait 0.4 is 24, while wait 0 and any negative S
				// run none and only reprint the screen.
				for (int i = 0; i < Math.Round(number * 60); i ++) Engine.frame(frameTime);
			} else {
				return "commands: play, tap X, wait S, music off, music on, sound off, sound on, scores";
			}
			break;
		}
		return screen();
	}

	/// <summary>Screen pixels of a world position, from the camera's view.</summary>
	static string pixels (Vector3 world) {
		Transform camera = Camera.main.transform;
		// 480 / (2 × 5) = 48 pixels per unit; a world x equal to the camera's lands at 400, the
		// middle of 800.
		float perUnit = Screen.height / (2 * Camera.main.orthographicSize);
		return Math.Round((world.x - camera.position.x) * perUnit + Screen.width / 2f) + ", " + Math.Round((world.y - camera.position.y) * perUnit + Screen.height / 2f);
	}

	public static string screen () {
		AudioSource sound = setup.GetComponent<AudioSource>();
		string shown = setup.scoreText.gameObject.activeSelf ? "score " + setup.scoreText.text : "score hidden";
		shown += " | crowns " + setup.crowns.Count(c => c.activeSelf);
		// Only the x part of pixels is kept; with the camera at x 7.5, ogonek standing there reads
		// 400.
		shown += " | ogonek x " + pixels(setup.ogonek.transform.position).Split(',')[0] + " " + frames.FirstOrDefault(f => setup.ogonek.transform.Find(f).gameObject.activeSelf);
		shown += " | clip " + (sound.isPlaying ? sound.clip.name : "none");
		shown += " | music " + (Camera.main.GetComponent<AudioSource>().isPlaying ? "on" : "off");
		if (setup.endScreen.activeSelf) shown += " | end screen, score " + setup.endScore.text + (setup.newBest.activeSelf ? ", new best" : "");
		foreach (GameObject drop in setup.paczki.Concat(setup.hazards).Where(d => d.activeSelf)) {
			shown += " | " + (setup.paczki.Contains(drop) ? "treat" : "hazard") + " at " + pixels(drop.transform.position);
		}
		if (setup.title.activeSelf) shown += " | title scale " + setup.title.transform.localScale.x.ToString("0.00", CultureInfo.InvariantCulture);
		shown += " | crumbs " + setup.crumbs.Count(c => c.activeSelf) + ", stars " + setup.stars.Count(s => s.activeSelf);
		return shown + " | particles box " + background.shape.box.x.ToString("0.00", CultureInfo.InvariantCulture);
	}

	static void Main () {
		build();
		Console.WriteLine(screen());
		string line;
		while ((line = Console.ReadLine()) != null) Console.WriteLine(command(line));
	}
}
