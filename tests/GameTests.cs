/*
 * Checks the game scripts by playing the scene that Program builds, mostly through its typed
 * commands and the screen line they return. xUnit makes a new instance for each test, so the
 * constructor gives every test a fresh scene with Random seeded to 7. Program and the engine keep
 * their state in statics, which is why parallel runs are turned off for the assembly. fall places
 * pooled drops just above ogonek and runs frames until they touch it, and endGame spends every
 * crown. The rest read the screen fields or object states directly.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test plays the scene as the example host builds it, through its typed commands.</summary>
public class GameTests {
	Setup setup => Program.setup;

	/// <summary>
	/// Seeding comes before build, so random calls made during the first frame's Start repeat from
	/// run to run.
	/// </summary>
	public GameTests () {
		UnityEngine.Random.InitState(7);
		Program.build();
	}

	/// <summary>
	/// Returns the screen line of the last command only, or null when given none.
	/// </summary>
	static string run (params string[] commands) {
		string screen = null;
		foreach (string command in commands) screen = Program.command(command);
		return screen;
	}
	static int shown (GameObject[] objects) => objects.Count(o => o.activeSelf);

	/// <summary>Drops members of a pool from just above ogonek, as drop() places them, and waits for the contact.</summary>
	List<GameObject> fall (GameObject[] pool, int count = 1, float sideways = 0) {
		// Takes the first hidden members, so it returns fewer drops when fewer are hidden.
		List<GameObject> drops = pool.Where(d => !d.activeSelf).Take(count).ToList();
		foreach (GameObject drop in drops) {
			if (pool == setup.hazards) drop.tag = "hazard";
			// From rest 1.6 above, a drop touches ogonek once the gap falls under 1 (half of the
			// two one-unit heights); the stub's fall covers 0.0013625 × n(n+1) after n frames,
			// passing 0.6 at frame 21, inside the 24 of wait 0.4.
			drop.transform.position = setup.ogonek.transform.position + new Vector3(sideways, 1.6f, 0);
			drop.GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
			drop.SetActive(true);
		}
		run("wait 0.4");
		return drops;
	}
	void endGame () {
		fall(setup.hazards, 4);
		run("wait 2");
	}

	[Fact]
	public void startLaysOutSpotsCameraAndOgonek () {
		// The view is 16.667 wide, and four 2.5-wide spots leave 6.667, or 1.6667 each, so the
		// spots sit at 0, 4.1667, 8.333 and 12.5, and the camera sits at 8.333 − 0.8333 = 7.5.
		float width = 10f * 800 / 480, spotW = 2.5f, remainder = (width - spotW * 4) / 4;
		for (int i = 0; i < 4; i ++) Assert.Equal((spotW + remainder) * i, setup.spots[i].transform.position.x, 4);
		Assert.Equal(width / 2 - remainder / 2, Camera.main.transform.position.x, 4);
		Assert.Equal(Camera.main.transform.position.x, setup.ogonek.transform.position.x);
		Assert.Equal(0, shown(setup.crowns));
		Assert.False(setup.scoreText.gameObject.activeSelf);
	}

	[Fact]
	public void playShowsScoreAndCrownsThenDropsFromSpots () {
		run("play");
		Assert.All(new[] { setup.title, setup.playButton, setup.endScreen, setup.newBest, setup.soundOptions }, o => Assert.False(o.activeSelf));
		Assert.Equal("0", setup.scoreText.text);
		Assert.Equal(3, shown(setup.crowns));
		Assert.Equal(0, shown(setup.paczki) + shown(setup.hazards));
		run("wait 0.55");
		GameObject first = setup.paczki.Concat(setup.hazards).Single(d => d.activeSelf);
		Assert.Contains(setup.spots, spot => spot.transform.position.x == first.transform.position.x);
		run("wait 1.5");
		Assert.Single(setup.paczki.Concat(setup.hazards), d => d.activeSelf && d.transform.position.y > 4);
	}

	[Fact]
	public void tapWalksOgonekToItFacingItsWay () {
		run("play", "tap 300");
		Assert.True(setup.ogonek.transform.localScale.x < 0);
		// One tap takes 0.0125 off the starting 1.5, and a tap before play takes nothing, as
		// tapsBeforePlayDoNothing checks.
		Assert.Equal(1.4875f, setup.dropRate, 4);
		Assert.True(setup.GetComponent<AudioSource>().loop);
		// Pixel 300 maps to (300 / 800 − 0.5) × 16.667 + 7.5 ≈ 5.4167; back through pixels,
		// (5.4167 − 7.5) × 48 + 400 = 300, where ogonek ends up.
		Assert.Equal(5.4167f, setup.target.transform.position.x, 3);
		// The third field reads "ogonek x N frame", so word 3 is the frame, sampled at 0.1, 0.3,
		// 0.5 and 0.7 seconds after the tap.
		Assert.Equal(new[] { "walk1", "walk2", "walk3", "walk2" }, new[] { 0.1f, 0.2f, 0.2f, 0.2f }.Select(s => run("wait " + s).Split(" | ")[2].Split(' ')[3]));
		Assert.Contains("clip walk", run("wait 0.05"));
		Assert.Contains("ogonek x 300 open | clip none", run("wait 0.25"));
	}

	[Fact]
	public void treatOntoStillOgonekIsEatenThenTapsWorkAgain () {
		run("play");
		GameObject treat = fall(setup.paczki).Single();
		Assert.False(treat.activeSelf);
		Assert.Equal("1", setup.scoreText.text);
		Assert.Equal("1", setup.endScore.text);
		Assert.Contains("snap | clip swallow", run("tap 100"));
		Assert.InRange(shown(setup.crumbs), 2, 6);
		Assert.Contains("open", run("wait 0.5"));
		Assert.Contains("walk1", run("tap 100"));
	}

	[Fact]
	public void hazardOntoOgonekCostsACrownOnce () {
		run("play");
		GameObject hazard = fall(setup.hazards).Single();
		// wait 0 runs no frame and only reprints the screen the contact left.
		Assert.Contains("crowns 2 | ogonek x 400 hit | clip hit", run("wait 0"));
		Assert.InRange(shown(setup.stars), 2, 4);
		// Moving the same hazard back above ogonek brings a fresh contact within 0.6 seconds, yet
		// the crowns stay at two.
		hazard.transform.position = setup.ogonek.transform.position + new Vector3(0, 1.6f, 0);
		run("wait 0.6");
		Assert.Equal(2, shown(setup.crowns));
	}

	[Fact]
	public void fourthHitEndsTheGameWithTheEndScreen () {
		run("play");
		fall(setup.hazards, 3);
		Assert.Contains("crowns 0 | ogonek x 400 hit", run("wait 0"));
		fall(setup.hazards);
		string screen = run("wait 0");
		Assert.StartsWith("score hidden | crowns 0 | ogonek x 400 dead", screen);
		Assert.Contains("end screen, score 0, new best", screen);
		Assert.True(setup.soundOptions.activeSelf);
	}

	[Fact]
	public void dropsStopAfterTheGameEndsUntilPlayAgain () {
		run("play");
		endGame();
		run("wait 3");
		Assert.Equal(0, shown(setup.paczki) + shown(setup.hazards));
		Assert.Contains("score 0 | crowns 3 | ogonek x 400 open", run("play"));
		run("wait 0.55");
		Assert.Equal(1, shown(setup.paczki) + shown(setup.hazards));
		fall(setup.hazards, 4);
		// After a second game ends, a play shortly after it gets no drop near the spots within its
		// first 0.45 seconds.
		run("wait 0.7", "play", "wait 0.45");
		Assert.DoesNotContain(setup.paczki.Concat(setup.hazards), d => d.activeSelf && d.transform.position.y > 4);
	}

	[Fact]
	public void onlyAStrictlyHigherScoreIsANewBest () {
		// The first game's 0 is a new best because build cleared PlayerPrefs; the second's equal 0
		// is not; the third catches one treat and stores 1.
		run("play");
		endGame();
		Assert.True(setup.newBest.activeSelf);
		run("play");
		endGame();
		Assert.False(setup.newBest.activeSelf);
		run("play");
		fall(setup.paczki);
		endGame();
		Assert.Contains("end screen, score 1, new best", run("wait 0"));
		Assert.Equal(1, PlayerPrefs.GetInt("HighPaczki"));
	}

	[Fact]
	public void floorTakesBackWhateverFallsBelowTheScreen () {
		run("play");
		// Five units aside is past the 1.5 that ogonek's two-unit and a drop's one-unit widths
		// allow, so neither drop touches ogonek.
		List<GameObject> drops = fall(setup.paczki, 1, 5).Concat(fall(setup.hazards, 1, -5)).ToList();
		Assert.All(drops, d => Assert.True(d.activeSelf));
		// By the end the hazard, dropped second, has fallen 60 frames, 0.0013625 × 60 × 61 ≈ 4.99
		// units from -1.9; it entered the floor's reach, below -6, at frame 55, and the treat did
		// so 24 frames sooner.
		run("wait 0.6");
		Assert.All(drops, d => Assert.False(d.activeSelf));
	}

	[Fact]
	public void treatOntoWalkingOgonekFallsOn () {
		run("play", "tap 100");
		GameObject treat = fall(setup.paczki).Single();
		Assert.True(treat.activeSelf);
		Assert.Equal("0", setup.scoreText.text);
	}

	[Fact]
	public void tapsBeforePlayDoNothing () {
		Assert.Contains("ogonek x 400 open | clip none", run("tap 100"));
		Assert.Equal(1.5f, setup.dropRate);
	}

	[Fact]
	public void dropIntervalStopsShorteningAtAboutPointThree () {
		run("play");
		setup.dropRate = 0.31f;
		run("tap 100", "tap 200");
		// 0.31 − 0.0125 = 0.2975 after the first tap, and the second tap leaves it there.
		Assert.Equal(0.2975f, setup.dropRate, 4);
	}

	[Fact]
	public void musicButtonsStopAndRestartTheCamerasMusic () {
		Assert.Contains("music off", run("music off"));
		Assert.False(setup.muteMusic.activeSelf);
		Assert.True(setup.musicMuted.activeSelf);
		Assert.Contains("music on", run("music on"));
		Assert.True(setup.muteMusic.activeSelf);
		Assert.False(setup.musicMuted.activeSelf);
	}

	[Fact]
	public void soundButtonsGateTheClipsThatStartLater () {
		run("play", "sound off");
		Assert.False(setup.muteSound.activeSelf);
		Assert.True(setup.soundMuted.activeSelf);
		Assert.Contains("walk1 | clip none", run("tap 100"));
		run("sound on");
		Assert.True(setup.muteSound.activeSelf);
		Assert.False(setup.soundMuted.activeSelf);
		Assert.Contains("walk1 | clip walk", run("tap 700"));
	}

	[Fact]
	public void catchWithSoundsOffPlaysNoClip () {
		run("play", "sound off");
		fall(setup.paczki);
		Assert.Contains("snap | clip none", run("wait 0"));
	}

	[Fact]
	public void scoresButtonPrintsScores () {
		// The screen line is returned rather than written, so only the scripts' print reaches the
		// captured output.
		StringWriter output = new StringWriter();
		System.Console.SetOut(output);
		run("scores");
		Assert.Equal("SCORES!", output.ToString().Trim());
	}

	[Fact]
	public void titleGrowsTowardItsLargestScale () {
		run("wait 0.2");
		Assert.InRange(setup.title.transform.localScale.x, 1.05f, 1.2f);
	}

	[Fact]
	public void titleTurnsBackNearBothEnds () {
		List<float> scales = Enumerable.Range(0, 200).Select(n => {
			Engine.frame(1 / 60f);
			return setup.title.transform.localScale.x;
		}).ToList();
		// top is the last frame before the first drop in scale, and bottom is the last frame
		// before the next rise; the ranges below sit just inside 1.2 and 0.9.
		int top = Enumerable.Range(1, 199).First(i => scales[i] < scales[i - 1]) - 1;
		int bottom = Enumerable.Range(top + 1, 199 - top).First(i => scales[i] > scales[i - 1]) - 1;
		Assert.InRange(scales[top], 1.145f, 1.2f);
		Assert.InRange(scales[bottom], 0.9f, 0.955f);
		Assert.True(scales.Skip(bottom).Max() > 1.1f);
	}

	/// <summary>The crumbs of a catch, each with where it started and its flight frame by frame.</summary>
	List<(GameObject crumb, Vector3 start, List<Vector3> path)> crumbFlights (int frames) {
		run("play");
		Vector3 start = fall(setup.paczki).Single().transform.position;
		var flights = setup.crumbs.Where(c => c.activeSelf).Select(c => (c, start, new List<Vector3>())).ToList();
		for (int n = 0; n < frames; n ++) {
			Engine.frame(1 / 60f);
			foreach (var (crumb, _, path) in flights) path.Add(crumb.transform.position);
		}
		return flights;
	}

	[Fact]
	public void crumbsRiseDriftSpinFallThenStop () {
		var (crumb, start, path) = crumbFlights(75)[0];
		float top = path.Max(p => p.y);
		Assert.True(top > start.y);
		Assert.True(path[74].y < top);
		// The sideways drift has stopped by frame 40, while the crumb keeps falling.
		Assert.Equal(path[40].x, path[74].x);
		Assert.All(path, p => Assert.Equal(4, p.z));
		Assert.NotEqual(0, crumb.transform.rotation.eulerAngles.z);
		Assert.True(crumb.activeSelf);
		run("wait 0.2");
		Assert.False(crumb.activeSelf);
	}

	[Fact]
	public void crumbComesBackWithNewSpeeds () {
		GameObject crumb = crumbFlights(0)[0].crumb;
		float rotSpeed = crumb.GetComponent<randomFly>().rotSpeed;
		run("wait 1.5");
		Assert.False(crumb.activeSelf);
		Assert.NotEqual(rotSpeed, crumb.GetComponent<randomFly>().rotSpeed);
	}

	[Fact]
	public void backgroundParticlesFillTheVisibleWidth () {
		// 10 × 800 / 480 ≈ 16.67, the visible width in world units.
		Assert.Equal(16.67f, Program.background.shape.box.x, 2);
		Assert.Equal(1, Program.background.shape.box.y);
	}
}
