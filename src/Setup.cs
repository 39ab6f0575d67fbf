/*
 * Runs the game: it lays out drop spots across the screen, moves the character toward taps,
 * schedules falling items and handles catches, hits, score, lives and audio toggles. Start must
 * run first because it caches the character's animation frames and lays out the scene;
 * playFunction then resets state and starts the drop loop. drop reschedules itself through Invoke,
 * and nextStep and resetOgonek are also run later through Invoke. KillDrops calls gulp and bump,
 * which clear playing and walking, the same flags KillDrops checks before it allows a catch.
 */
using UnityEngine;
using UnityEngine.UI;

public class Setup : MonoBehaviour {
	/// <summary>
	/// Tracks which way the sprite faces, so localScale.x is negated only when the walking
	/// direction actually changes.
	/// </summary>
	bool facingRight = true;
	public GameObject[] spots;
	int i;
	int length;
	float height;
	float width;
	float spotW;
	float remainder;
	public GameObject ogonek;
	float ogonekW;
	public bool playing;
	bool dead;
	public GameObject title;
	public GameObject playButton;
	public GameObject[] paczki;
	public GameObject[] hazards;
	GameObject openFrame;
	GameObject snapFrame;
	GameObject walk1Frame;
	GameObject walk2Frame;
	GameObject walk3Frame;
	GameObject hitFrame;
	GameObject deadFrame;
	public bool walking;
	/// <summary>
	/// World units per second passed to MoveTowards in Update.
	/// </summary>
	float speed = 2.5f;
	Quaternion defaultRot;
	private Vector3 newPosition;
	public int walkStep;
	/// <summary>
	/// Seconds between drops; it starts at 1.5 and shrinks with each tap.
	/// </summary>
	public float dropRate;
	AudioSource audio;
	public AudioClip swallowClip;
	public AudioClip hitClip;
	public AudioClip walkClip;
	public GameObject[] crumbs;
	public GameObject[] stars;
	public GameObject[] crowns;
	int score;
	public Text scoreText;
	public Text endScore;
	public GameObject endScreen;
	public GameObject newBest;
	/// <summary>
	/// Lives left, shown as that many active crowns.
	/// </summary>
	int hitPoints = 3;
	public GameObject target;
	public GameObject soundOptions;
	public GameObject muteMusic;
	public GameObject musicMuted;
	public GameObject muteSound;
	public GameObject soundMuted;
	bool sound;

	void Start () {
		sound = true;

		score = 0;
		scoreText.gameObject.SetActive(false);
		endScreen.gameObject.SetActive(false);
		newBest.SetActive(false);

		audio = GetComponent<AudioSource>();
		dropRate = 1.5f;
		walkStep = 0;
		playing = false;
		dead = false;
		length = spots.Length;
		height = Camera.main.orthographicSize * 2f;
		width = (height * Screen.width / Screen.height);
		spotW = spots[0].GetComponent<Renderer>().bounds.size.x;
		// Spare width is shared out per spot: a width of 17.78 with five spots each 2 wide gives
		// (17.78 - 10) / 5 = 1.556.
		remainder = (width - (spotW * length)) / length;
		Camera.main.transform.position = new Vector2((width / 2f) - (remainder / 2f), 0f);
		for (i = 0; i < length; i ++) {
			// Spot i sits at i * (spotW + remainder), so in that example the spots land at 0,
			// 3.556, 7.11 and so on, all at z 3.
			spots[i].transform.position = new Vector3((spotW * i) + (remainder * i), spots[i].transform.position.y, 3f);
		}
		for (i = 0; i < crowns.Length; i ++) {
			crowns[i].SetActive(false);
		}

		ogonekW = ogonek.GetComponent<Renderer>().bounds.size.x;
		ogonek.transform.position = new Vector3(Camera.main.transform.position.x, ogonek.transform.position.y, 1f);
		// The parent renderer stays hidden; the visible sprite is whichever child frame is active.
		ogonek.GetComponent<Renderer>().enabled = false;
		target.transform.position = new Vector3(ogonek.transform.position.x, target.transform.position.y, ogonek.transform.position.z);
		
		// Find returns null for a missing child and reading .gameObject then throws, so ogonek
		// needs children with exactly these names.
		openFrame = ogonek.transform.Find("open").gameObject;
		snapFrame = ogonek.transform.Find("snap").gameObject;
		walk1Frame = ogonek.transform.Find("walk1").gameObject;
		walk2Frame = ogonek.transform.Find("walk2").gameObject;
		walk3Frame = ogonek.transform.Find("walk3").gameObject;
		hitFrame = ogonek.transform.Find("hit").gameObject;
		deadFrame = ogonek.transform.Find("dead").gameObject;

		// Saved so that reused drops are reset to this orientation.
		defaultRot = paczki[0].transform.rotation;
	}
	void Update () {
		if (Input.GetMouseButtonDown(0) && playing) {
			walkTo(Input.mousePosition);
			// Starting at 1.5 and stepping down 0.0125 per tap, the rate reaches the 0.3 floor
			// after about 96 taps.
			if (dropRate > 0.3f) {
				dropRate -= 0.0125f;
			} // else its at max speed lol
		}

		if (walking) {
			if (newPosition.x > ogonek.transform.position.x && !facingRight) {
				ogonek.transform.localScale = new Vector3 (ogonek.transform.localScale.x * -1, ogonek.transform.localScale.y, ogonek.transform.localScale.z);
				facingRight = true;
			}
			if (newPosition.x < ogonek.transform.position.x && facingRight) {
				ogonek.transform.localScale = new Vector3 (ogonek.transform.localScale.x * -1, ogonek.transform.localScale.y, ogonek.transform.localScale.z);
				facingRight = false;
			}
			float step = speed * Time.deltaTime;
			// MoveTowards lands exactly on newPosition once the remaining distance is within one
			// step, so this equality test ends the walk.
			if (ogonek.transform.position != newPosition) {
				ogonek.transform.position = Vector3.MoveTowards(ogonek.transform.position, newPosition, step);
			} else {
				walking = false;

				audio.loop = false;
				audio.Stop();
				clearOgonek();
				openFrame.SetActive(true);
			}

		}
	}
	public void playFunction (){
		playing = true;
		dead = false;
		title.SetActive(false);
		playButton.SetActive(false);

		endScreen.SetActive(false);
		newBest.SetActive(false);
		soundOptions.SetActive(false);

		score = 0;
		scoreText.text = score.ToString();
		endScore.text = score.ToString();
		hitPoints = 3;

		dropRate = 1.5f;
		walkStep = 0;

		for (i = 0; i < crowns.Length; i ++) {
			crowns[i].SetActive(true);
		}
		scoreText.gameObject.SetActive(true);

		resetOgonek();
		// Starts the self-rescheduling drop loop, dropping a call the last game left pending; it
		// stops once dead is set.
		CancelInvoke("drop");
		Invoke("drop", 0.5f);
	}
	public void scoresFunction (){
		print("SCORES!");
	}
	public void walkTo(Vector3 pos) {
		// Clearing walking first makes the pending nextStep skip drawing while the frames are
		// reset.
		walking = false;
		clearOgonek();

		walkStep = 0;
		Vector3 newPosn = Camera.main.ScreenToWorldPoint(pos);
		// Only the tapped x is used; y and z stay those of the character, so it walks
		// horizontally.
		newPosition = new Vector3(newPosn.x, ogonek.transform.position.y, ogonek.transform.position.z);

		walking = true;
		if (sound) {
			
			audio.loop = true;
			audio.clip = walkClip;
			audio.Play();
		}
		// Cancels the pending frame change so repeated taps do not start a second animation chain.
		CancelInvoke("nextStep");
		nextStep();
		
		target.transform.position = new Vector3(newPosition.x, target.transform.position.y, ogonek.transform.position.z);

	}
	public void drop() {
		if (!dead) {
			// A value below 50 drops a paczek and any other value drops a hazard, so each is
			// picked about half the time.
			float rand = Random.Range (0f, 100f);
			int j = 0;
			// Integer Random.Range excludes the upper bound, so each spot is picked equally often.
			int startSpot = Random.Range (0, spots.Length);
			// Shuffling before the search picks a random free object instead of always the first
			// one.
			RandomizeArray (paczki);
			RandomizeArray (hazards);
			if (rand < 50f) {
				// The search covers spots.Length entries, so paczki and hazards need at least that
				// many; if every searched entry is active, nothing drops this round.
				for (j = 0; j < spots.Length; j ++) {
					if (!paczki [j].activeSelf) {
						paczki [j].transform.rotation = defaultRot;
						paczki [j].transform.position = spots [startSpot].transform.position;
						paczki [j].GetComponent<Rigidbody2D> ().velocity = new Vector2 (0, 0);
						paczki [j].SetActive (true);
						paczki [j].GetComponent<Rigidbody2D> ().isKinematic = false;
						break;
					}
				}
			} else {
				for (j = 0; j < spots.Length; j ++) {
					if (!hazards [j].activeSelf) {
						// The tag is restored because KillDrops clears it after a hit.
						hazards [j].tag = "hazard";
						hazards [j].transform.rotation = defaultRot;
						hazards [j].transform.position = spots [startSpot].transform.position;
						hazards [j].GetComponent<Rigidbody2D> ().velocity = new Vector2 (0, 0);
						hazards [j].SetActive (true);
						hazards [j].GetComponent<Rigidbody2D> ().isKinematic = false;
						break;
					}
				}
			}
			// Rescheduling with the current dropRate lets taps speed up later drops.
			Invoke ("drop", dropRate);
		}
	}
	void clearOgonek() {
		openFrame.SetActive(false);
		snapFrame.SetActive(false);
		walk1Frame.SetActive(false);
		walk2Frame.SetActive(false);
		walk3Frame.SetActive(false);
		hitFrame.SetActive(false);
		deadFrame.SetActive(false);
	}
	/// <summary>
	/// Runs through Invoke after a catch or a hit; playing comes back only if the game was not lost
	/// in the meantime.
	/// </summary>
	void resetOgonek() {
		if (!dead) {
			clearOgonek();
			playing = true;
			openFrame.SetActive(true);
		}
	}
	public void gulp(Vector3 objPos) {
		if (!dead) {
			if (sound) {
				audio.Stop ();
				audio.loop = false;
				audio.clip = swallowClip;
				audio.Play ();
			}
			walking = false;
			// Clearing playing blocks taps and catches for the 0.5 second pose until resetOgonek
			// runs.
			playing = false;
			clearOgonek ();
			snapFrame.SetActive (true);
			Invoke ("resetOgonek", 0.5f);
			makeCrumbs (objPos);
			checkHitPoints (1f);
			score ++;
			scoreText.text = score.ToString ();
			endScore.text = score.ToString ();
		}
	}
	public void bump(Vector3 objPos) {
		if (!dead) {
			if (sound) {
				audio.Stop ();
				audio.loop = false;
				audio.clip = hitClip;
				audio.Play ();
			}
			walking = false;
			playing = false;
			clearOgonek ();
			hitFrame.SetActive (true);
			Invoke ("resetOgonek", 0.5f);
			makeStars (objPos);
			// Takes one life away, or ends the game when none are left.
			checkHitPoints (-1f);
		}
	}
	void nextStep() {
		if (walking) {
			clearOgonek ();
			// Frames cycle walk1, walk2, walk3, walk2 and back, one every 0.2 seconds, until
			// walking is false.
			if (walkStep == 0) {
				walk1Frame.SetActive (true);
				walkStep = 1;
			} else if (walkStep == 1) {
				walk2Frame.SetActive (true);
				walkStep = 2;
			} else if (walkStep == 2) {
				walk3Frame.SetActive (true);
				walkStep = 3;
			} else if (walkStep == 3) {
				walk2Frame.SetActive (true);
				walkStep = 0;
			}
			Invoke ("nextStep", 0.2f);
		}
	}
	void RandomizeArray (GameObject[] objects) {
		int i = 0;
		int n = objects.Length;
		for (i = n - 1; i > 0; i--) {
			// j is drawn from 0 to i - 1, never i itself, so each pass swaps position i with a
			// strictly earlier one.
			int j = Random.Range(0, i);
			GameObject obj = objects [i];
			objects [i] = objects [j];
			objects [j] = obj;
		}
	}
	void makeCrumbs(Vector3 objPos) {
		RandomizeArray(crumbs);
		int j = 0;
		// Integer Range excludes 7, giving 2 to 6 crumbs; entries that are already active are
		// skipped, not reused, so fewer may appear.
		int ranCrumbs = Random.Range(2, 7);
		for (j = 0; j < ranCrumbs; j ++) {
			if (!crumbs [j].activeSelf) {
				crumbs [j].transform.position = objPos;
				crumbs[j].SetActive(true);
			}
		}
	}
	void makeStars(Vector3 objPos) {
		RandomizeArray(stars);
		int j = 0;
		// Gives 2 to 4 stars, with the same skipping of active ones.
		int ranStars = Random.Range(2, 5);
		for (j = 0; j < ranStars; j ++) {
			if (!stars [j].activeSelf) {
				stars [j].transform.position = objPos;
				stars[j].SetActive(true);
			}
		}
	}
	void checkHitPoints(float amt) {
		if (amt > 0) {
			if (hitPoints + amt <= 3f) {
			}
		} else {
			// From 3 lives, hits take them to 2, 1 and then 0; the fourth hit finds 0 - 1 below
			// zero and ends the game.
			if (hitPoints + amt >= 0) {
				hitPoints --;
			} else if (hitPoints + amt < 0) {
				playing = false;
				walking = false;
				dead = true;
				clearOgonek();
				deadFrame.SetActive(true);
				scoreText.gameObject.SetActive(false);
				endScreen.gameObject.SetActive(true);
				newBest.SetActive(false);
				soundOptions.SetActive(true);

				// The best score is kept in PlayerPrefs under HighPaczki; the first finished game
				// always counts as a new best, even with a score of 0.
				if (PlayerPrefs.HasKey("HighPaczki")) {
					if (score > PlayerPrefs.GetInt("HighPaczki")) {
						newBest.SetActive(true);
						PlayerPrefs.SetInt("HighPaczki", score);
					}
				} else { // creat new score
					PlayerPrefs.SetInt("HighPaczki", score);
					newBest.SetActive(true);
				}
			}
		}

		int j = 0;
		// All crowns go off and the first hitPoints come back on, so crowns needs at least three
		// entries.
		for (j = 0; j < crowns.Length; j ++) {
			crowns[j].SetActive(false);
		}
		for (j = 0; j < hitPoints; j ++) {
			crowns[j].SetActive(true);
		}
	}
	public void stopTheMusic(bool stop) {
		if (stop) {
			muteMusic.SetActive(false);
			musicMuted.SetActive(true);
			// Music plays from the main camera's AudioSource, which is separate from this object's
			// effects source.
			Camera.main.GetComponent<AudioSource>().Stop();
		} else {
			muteMusic.SetActive(true);
			musicMuted.SetActive(false);
			Camera.main.GetComponent<AudioSource>().Play();
		}
	}
	public void stopTheSounds(bool stop) {
		if (stop) {
			muteSound.SetActive(false);
			soundMuted.SetActive(true);
			// This flag is checked only before walkTo, gulp and bump start a new effect clip.
			sound = false;
		} else {
			muteSound.SetActive(true);
			soundMuted.SetActive(false);
			sound = true;
		}
	}
}
