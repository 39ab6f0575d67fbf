/*
 * Pulses an object's scale between its starting scale plus maxMultiplier and minus minMultiplier
 * on every axis.
 */
using UnityEngine;

public class throb : MonoBehaviour {
	Vector3 maxScale;
	Vector3 minScale;
	public float maxMultiplier;
	public float minMultiplier;
	bool growing;
	Vector3 startScale;
	Vector3 endScale;
	float buffer;
	public float speed;

	void Start () {
		buffer = 0.055f;
		maxScale = new Vector3(transform.localScale.x + maxMultiplier, transform.localScale.y + maxMultiplier, transform.localScale.z + maxMultiplier);
		minScale = new Vector3(transform.localScale.x - minMultiplier, transform.localScale.y - minMultiplier, transform.localScale.z - minMultiplier);
		growing = true;
		endScale = maxScale;
	}
	void Update () {
		// Lerp by a small fraction each frame only approaches endScale, so the direction turns
		// within buffer (0.055) of each limit; only x is tested.
		startScale = transform.localScale;
		if (growing) {
			if (transform.localScale.x >= maxScale.x - buffer) {
				endScale = minScale;
				growing = false;
			}
		} else {
			if (transform.localScale.x <= minScale.x + buffer) {
				endScale = maxScale;
				growing = true;
			}
		}
		transform.localScale = Vector3.Lerp(startScale, endScale, Time.deltaTime * speed);
	}
}
