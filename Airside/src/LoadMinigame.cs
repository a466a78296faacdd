/*
 * OnClick asks the ShardManager instance to switch rooms to SceneToLoad, passing an empty string.
 */
using UnityEngine;

public class LoadMinigame : MonoBehaviour
{
    public SceneConstants.Scene SceneToLoad;
    
    public void OnClick()
    {
        ShardManager.Instance.SwitchRoom(SceneToLoad, string.Empty);
    }
}
