/*
 * Waits TimeToWait seconds after Start, three by default, then loads SceneToLoad by name.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class WaitThenLoad : MonoBehaviour
{
	public string SceneToLoad;

	public float TimeToWait = 3f;

	void Start()
	{
		StartCoroutine(WaitThenLoadScene());
	}
	private IEnumerator WaitThenLoadScene()
	{
		yield return new WaitForSeconds(TimeToWait);
		SceneManager.LoadScene(SceneToLoad);
	}
}
