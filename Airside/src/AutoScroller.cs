using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using TORBENIA.UnityExtensions;

[RequireComponent(typeof(Scrollbar))]
public class AutoScroller : MonoBehaviour
{
	public float ChangePerSecond = 0.3f;

	private Scrollbar _scrollbar;

	void Start()
	{
		this.CheckComponentExists(ref _scrollbar);

		StartCoroutine(ScrollTowards());
	}

	private IEnumerator ScrollTowards()
	{
		// Lowers the value by ChangePerSecond each second, scaled by the frame time.
		// A lerp factor of 1 returns the clamped target, and the loop stops at 0.
		while (_scrollbar.value > 0)
		{
			_scrollbar.value = Mathf.Lerp(_scrollbar.value, Mathf.Clamp01(_scrollbar.value - ChangePerSecond * Time.deltaTime), 1);

			yield return new WaitForEndOfFrame();
		}
	}
}
