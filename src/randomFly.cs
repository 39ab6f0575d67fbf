/*
 * Animates a pooled crumb or star: it rises with a random drift and spin and slows every frame,
 * then disables itself and rerolls its values before it is reused.
 */
using UnityEngine;

public class randomFly : MonoBehaviour {
	float upSpeed;
	float overSpeed;
	float lifeMax = 12f;
	float lifeStep = 0.15f;
	float currentLife;
	float upSlow = 0.007f;
	float overSlow = 0.005f;
	public float rotSpeed;
	float rotMax;

	void Start () {
		rotMax = 200;
		// Speeds are in world units per frame, not per second, so the distance flown depends on
		// the frame count, not on time.
		upSpeed = Random.Range (0.05f, 0.15f);
		overSpeed = Random.Range (-0.15f, 0.15f);
		rotSpeed = Random.Range (-rotMax, rotMax);
	}
	void Update () {
		if (gameObject.activeSelf) {
			// lifeStep is added per frame, so 12 / 0.15 gives about 80 frames of flight
			// regardless of frame time.
			if (currentLife <= lifeMax) {
				currentLife += lifeStep;
				transform.position = new Vector3 (transform.position.x + overSpeed, transform.position.y + upSpeed, 4);
				transform.Rotate(Vector3.forward * (rotSpeed * Time.deltaTime));
				// Drift shrinks by overSlow toward zero and stops at zero instead of crossing to
				// the other side.
				if (overSpeed != 0) {
					if (overSpeed > 0) {
						if (overSpeed - overSlow >= 0) {
							overSpeed -= overSlow;
						} else {
							overSpeed = 0;
						}
					} else {
						if (overSpeed + overSlow <= 0) {
							overSpeed += overSlow;
						} else {
							overSpeed = 0;
						}
					}
				}
				// Rise shrinks by 0.007 each frame, so a start of 0.1 turns into a fall after
				// about 14 frames.
				upSpeed -= upSlow;
			} else {
				// Start runs only once, so the values are rerolled here before the object is next
				// activated.
				gameObject.SetActive (false);
				upSpeed = Random.Range (0.05f, 0.15f);
				overSpeed = Random.Range (-0.15f, 0.15f);
				rotSpeed = Random.Range (-rotMax, rotMax);
				currentLife = 0;
			}
		}
	}
}
