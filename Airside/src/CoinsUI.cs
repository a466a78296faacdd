/*
 * Empty MonoBehaviour that marks the coins tab panel, which IAPUI shows and hides.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;


public class CoinsUI : MonoBehaviour
{
}
