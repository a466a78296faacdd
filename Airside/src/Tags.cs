/*
 * String constants for the Player and GameController tag names.
 */
using UnityEngine;

public class Tags : MonoBehaviour 
{
	public const string player = "Player";
	public const string gameController = "GameController";
}
