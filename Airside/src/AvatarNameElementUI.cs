using TORBENIA.UnityExtensions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Polls every frame until PlayerDataManager supplies a non-empty display name, then writes the
/// name once and stops.
/// </summary>
[RequireComponent(typeof(Text))]
public class AvatarNameElementUI : MonoBehaviour
{
	private Text _avatarName;

	private bool _initialized;

	private void Awake()
	{
		_avatarName = this.CheckComponentExists<Text>();
		_initialized = false;
	}

	private void Update()
    {
        if (_initialized)
            return;

        ObtainUserName ();
    }

    private void ObtainUserName()
    {
		//Get the name from parent - we don't know or care how we get it, as that is responsibility of Player Data Manager.
		var nameToBeApplied = PlayerDataManager.Instance.DisplayName;

		if (!string.IsNullOrEmpty (nameToBeApplied)) 
		{
			_avatarName.text = nameToBeApplied;
			_initialized = true;
        }
    }
}
