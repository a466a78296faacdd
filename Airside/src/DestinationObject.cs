using UnityEngine;

/// <summary>
/// A simple object that, on a click, sends the player to a given object.
/// </summary>
[RequireComponent(typeof(Collider))]
public class DestinationObject : MonoBehaviour
{
    /// <summary>
    /// The destination for the player.
    /// </summary>
    public Transform EndDestinationPoint;

    /// <summary>
    /// Called externally via playmaker.
    /// Forwards the player to this object.
    /// </summary>
    public void OnObjectClick()
    {
        // A missing destination only logs a warning, and the click does nothing.
        if (EndDestinationPoint == null)
        {
            TORBENIADebug.LogWarning(string.Format("DestinationObject.OnObjectClick() - No destination set on {0}.", name));
            return;
        }
        PlayerAPI.Instance.PlayerMovement.SetTargetPosition(EndDestinationPoint.position);
    }
}
