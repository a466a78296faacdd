/*
 * Sends the local player to a hangar by switching ShardManager to the MyHangar scene for a PlayFab
 * ID; their own hangar uses the local player's ID.
 */
using ExitGames.Client.Photon;
using TORBENIA.GeneralExtensions;
using PlayFab;
using UnityEngine;

public class MyHangarManager : MonoBehaviour
{
    private static MyHangarManager _instance;

    public static MyHangarManager Instance => _instance;

    private void Awake()
    {
        _instance = this;
    }

    public void GoToMyHangar()
    {
        GoToHangar(PlayerDataManager.Instance.PlayFabId);
    }

    public void GoToPlayerHangar(string playerID)
    {
        GoToHangar(playerID);
    }

    private void GoToHangar(string playerID)
    {
        ShardManager.Instance.SwitchRoom(SceneConstants.Scene.MyHangar, playerID);
    }
}
