/*
 * Declares a component with no members, so attaching it adds no behaviour of its own.
 */
using UnityEngine;

public class Pivot : MonoBehaviour
{

}
