/*
 * Gives a scene object a public integer Index.
 */
using UnityEngine;

public class VisualCatering : MonoBehaviour {
    public int Index;
}
