/*
 * Catches falling items for the game controller: the mouth trigger reports a caught paczek, the
 * mouth collider reports a hazard hit, and a trigger that is not the mouth deactivates anything
 * that enters it.
 */
using UnityEngine;

public class KillDrops : MonoBehaviour {
	public bool isMouth;
	public GameObject scriptObject;
	void OnTriggerEnter2D (Collider2D obj) {
		if (isMouth) {
			// A paczek is caught only while playing and standing still; otherwise it passes
			// through.
			if (obj.gameObject.tag == "paczek" && scriptObject.GetComponent<Setup>().playing && !scriptObject.GetComponent<Setup>().walking) {
				obj.gameObject.SetActive(false);
				scriptObject.GetComponent<Setup>().gulp(obj.transform.position);
			}
		} else {
			obj.gameObject.SetActive(false);
		}
	}
	void OnCollisionEnter2D (Collision2D obj) {
		if (isMouth) {
			if (obj.gameObject.tag == "hazard") {
				scriptObject.GetComponent<Setup>().bump(obj.transform.position);
				// Untagging makes each hazard cost at most one life, even if it touches the mouth
				// again.
				obj.gameObject.tag = "Untagged";
			}
		}
	}
}
