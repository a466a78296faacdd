/*
 * Writes the environment's application version from VersioningHelpers into the Text on the same
 * object. This happens once, in Start, after Awake has found that Text.
 */
using TORBENIA.GeneralExtensions;
using TORBENIA.UnityExtensions;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class VersionElementUI : MonoBehaviour
{
    private Text _versionText;

    private void Awake()
    {
        _versionText = this.CheckComponentExists<Text>();
    }
    void Start()
    {
        _versionText.text = VersioningHelpers.EnvironmentApplicationVersion;
    }
}
