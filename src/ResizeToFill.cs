/*
 * Sets the particle system's box emitter to the camera's full visible width, with a height of one,
 * at start.
 */
using UnityEngine;

public class ResizeToFill : MonoBehaviour {
	private ParticleSystem.ShapeModule shape;
	private float height;
	private float width;

	void Start () {
		height = Camera.main.orthographicSize * 2f;
		width = height * Screen.width / Screen.height;
		shape = GetComponent<ParticleSystem>().shape;
		shape.box = new Vector2(width, 1);
	}
	void Update () {
	}
}
