/*
 * Holds an index and shows or hides its GameObject through Show.
 */
using UnityEngine;

public class VisualLuggage : MonoBehaviour {
	public int Index;

	public void Show(bool state) {
		gameObject.SetActive(state);
	}
}
