/*
 * Empty MonoBehaviour that marks the airport points tab panel, which IAPUI shows and hides.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;


public class AirportPointsUI : MonoBehaviour
{
}
