/*
 * Declares LiftyCar, a Unity MonoBehaviour component with no members or behavior.
 */
using System;
using Random = UnityEngine.Random;
using UnityEngine;

public class LiftyCar : MonoBehaviour
{
}
