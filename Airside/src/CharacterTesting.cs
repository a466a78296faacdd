/*
 * Spawns copies of a character prefab from on-screen buttons. Each copy gets a random spot on the
 * ground and, a second later, a random animation state. OnGUI handles the buttons and the counter,
 * AnimateRandomly drives each copy through its Animator, and GetRandomPosition picks where it
 * stands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

	public class CharacterTesting : MonoBehaviour
	{
        public SkinnedMeshCombiner skinnedMeshCombiner;
		/// <summary>
		/// Starts at 1, so the label counts one avatar before any button is pressed; each button
		/// then adds the number it spawned.
		/// </summary>
		private int _count =  1;
		
		void OnGUI()
		{
			GUI.Label(new Rect(100f, 50f, 150, 50), string.Format("# avatars: {0}", _count));
			if (GUI.Button(new Rect(100f, 100f, 150, 50), "Create 1 character"))
			{
				// Clones the whole GameObject the combiner sits on, with all of its components,
				// and starts a separate coroutine for the clone.
				GameObject newObj = GameObject.Instantiate(skinnedMeshCombiner.gameObject);
				StartCoroutine(AnimateRandomly(newObj));
				_count++;
			}
			if (GUI.Button(new Rect(100f, 200f, 150, 50), "Create 5 characters"))
			{
				for(int i=0; i<5; i++) {
					GameObject newObj = GameObject.Instantiate(skinnedMeshCombiner.gameObject);
					StartCoroutine(AnimateRandomly(newObj));
				}
				_count += 5;
			}
			if (GUI.Button(new Rect(100f, 300f, 150, 50), "Create 10 characters"))
			{
				for(int i=0; i<10; i++) {
					GameObject newObj = GameObject.Instantiate(skinnedMeshCombiner.gameObject);
					StartCoroutine(AnimateRandomly(newObj));
				}
				_count += 10;
			}
			if (GUI.Button(new Rect(100f, 400f, 150, 50), "Create 20 characters"))
			{
				for(int i=0; i<20; i++) {
					GameObject newObj = GameObject.Instantiate(skinnedMeshCombiner.gameObject);
					StartCoroutine(AnimateRandomly(newObj));
				}
				_count += 20;
			}
		}

		/// <summary>
		/// Runs once per spawned copy: it places the copy, waits one second, then draws r in [0, 3)
		/// to pick a branch. For example, r = 0.7 sets Speed, r = 1.4 sets Sit and r = 2.6 fires
		/// Laugh.
		/// </summary>
		IEnumerator AnimateRandomly(GameObject characterGo)
		{
			characterGo.transform.position = GetRandomPosition();
			
			yield return new WaitForSeconds(1);

			float randomAnimation = UnityEngine.Random.Range(0f, 3f);
			TORBENIADebug.Log(string.Format("Random animation: {0}", randomAnimation));

			if (randomAnimation < 1)
			{
				// The int overload of Random.Range excludes its maximum, so Speed becomes one of
				// 0, 1, 2, 3 or 4.
				characterGo.GetComponent<Animator>().SetFloat("Speed", (float)UnityEngine.Random.Range(0,5));
				TORBENIADebug.Log("Set speed");
			}
			if (randomAnimation >= 1 && randomAnimation < 2)
			{
				TORBENIADebug.Log("Sit");
				characterGo.GetComponent<Animator>().SetBool("Sit", true);
			}
			if (randomAnimation  > 2 && randomAnimation < 3)
			{
				TORBENIADebug.Log("Laugh");
				characterGo.GetComponent<Animator>().SetTrigger("Laugh");
			}
		}

		private Vector3 GetRandomPosition()
		{
			float x = UnityEngine.Random.Range(-5.2f, 5.2f);
			float z = UnityEngine.Random.Range(-0.5f, 10f);
			return new Vector3(x, 0, z);
		}
		
	}
