using UnityEngine;

/// <summary>
/// Tracks whether the player has a new account and must go to character creation.
/// </summary>
public class GameManager : MonoBehaviour
{
    private bool _isNewAccount;

    /// <summary>
    /// Holds the static instance of the GameManager.
    /// </summary>
    private static GameManager _instance;

    #region Properties

    /// <summary>
    /// Returns a bool depending on the status of the player.
    /// </summary>
    public bool GoToCharacterCreation
    {
        get
        {
            return _isNewAccount;
        }
        // Setting this also redirects the shard's next scene: character creation when true,
        // otherwise the scene after creation.
        set
        {
            _isNewAccount = value;
            ShardManager.Instance.SetDestinationScene(value ? SceneConstants.Scene.CharacterCreation : DestinationScene);
        }
    }

    /// <summary>
    /// Returns an enumreation which denotes which scene to be taken to after the player created a character.
    /// </summary>
    private SceneConstants.Scene DestinationScene
    {
        // Currently always None, so clearing the flag sets no destination scene.
        get
        {
            return SceneConstants.Scene.None;
        }
    }

	public static GameManager Instance
	{
		get { return _instance; }
	}

	#endregion

	#region Monobehaviour Methods

	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		_instance = this;
		_isNewAccount = false;
	}

	#endregion
}
