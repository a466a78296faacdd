using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using Hangar.ModeShared;
using Localization;


/// <summary>
/// Marker type for the airport points tab panel, toggled by IAPUI.
/// </summary>
public class AirportPointsUI : MonoBehaviour
{
}
