using System;
using UnityEngine;

/// <summary>
/// Root of the boot scene. It survives scene loads, and so do the managers on its GameObject and
/// its children. It holds the application's connection state, raising OnConnectionStateChanged on
/// every set, and whether the player logged in with a guest account (kept in PlayerPrefs).
/// </summary>
public class ApplicationManager : MonoBehaviour
{
    // Read back by LoginUI.Awake with Convert.ToBoolean, so the bool is saved in its string form.
    private const string IS_LOGGED_IN_AS_GUEST_KEY = "IsLoggedWithGuestAccount";

    private static ApplicationManager _instance;

    /// <summary>
    /// Found in the scene when asked for before this Awake has run (LoginUI.Awake may run first).
    /// </summary>
    public static ApplicationManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ApplicationManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Raised on every set, also when the value is set again: each room load sets ConnectedToRoom
    /// anew and CommManager subscribes to the new room's channels on it.
    /// </summary>
    public event Action<GameConstants.ConnectionState> OnConnectionStateChanged;

    private GameConstants.ConnectionState _connectionState = GameConstants.ConnectionState.Disconnected;
    private bool _isLoggedInAsGuest;

    public GameConstants.ConnectionState ConnectionState
    {
        get { return _connectionState; }
        set
        {
            TORBENIADebug.LogFormat("ApplicationManager.ConnectionState - {0} -> {1}", _connectionState, value);
            _connectionState = value;

            if (OnConnectionStateChanged != null)
            {
                OnConnectionStateChanged(value);
            }
        }
    }

    public bool IsLoggedInAsGuest
    {
        get { return _isLoggedInAsGuest; }
        set
        {
            _isLoggedInAsGuest = value;
            PlayerPrefs.SetString(IS_LOGGED_IN_AS_GUEST_KEY, value.ToString());
        }
    }

    private void Awake()
    {
        _instance = this;
        // The managers are components of this object or of its children, so they all stay alive
        // across the Empty, CharacterCreation and room loads.
        DontDestroyOnLoad(gameObject);

        if (PlayerPrefs.HasKey(IS_LOGGED_IN_AS_GUEST_KEY))
        {
            _isLoggedInAsGuest = Convert.ToBoolean(PlayerPrefs.GetString(IS_LOGGED_IN_AS_GUEST_KEY));
        }
    }

    private void Start()
    {
        // Buffs saved at the last disconnect are loaded once at launch; the first avatar spawn
        // (SkinnedMeshCombiner) respawns them.
        if (BuffManager.Instance != null)
        {
            BuffManager.Instance.Init();
        }
    }
}
