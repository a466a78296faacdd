using UnityEngine;

/// <summary>
/// Base of the scene-placed managers that are reached through a static Instance. The instance is
/// found lazily, on first use, so the subclasses keep their own private Awake and OnDestroy and
/// need not call into this class. Nothing is created: Instance is null while no live T exists
/// (before the scene holding it loads, or after it was destroyed), and callers check for that.
/// </summary>
public class TORBENIASingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            // A destroyed instance compares equal to null, so a stale cache is looked up again.
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
            }

            return _instance;
        }
    }
}
