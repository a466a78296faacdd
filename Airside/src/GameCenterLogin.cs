/*
 * Declares an empty LoginBase subclass that adds no members of its own.
 */
using UnityEngine;

public class GameCenterLogin : LoginBase
{

}
