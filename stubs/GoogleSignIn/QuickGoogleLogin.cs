// Stand-in for the QuickGoogleLogin Google Play sign-in component (QuickGoogleLogin): there is no
// Google account on this machine, so sign-in signs in a local test profile. Each request answers
// on a later frame, as the real asynchronous sign-in does: SignIn -> OnSignedIn(true),
// LoadFriends -> OnFriendsLoaded (the local profile has no Google friends), GetToken ->
// OnTokenObtained with the profile's access token, which the PlayFab stand-in accepts as a Google login.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class QuickGoogleLogin : MonoBehaviour
{
    private const string LOCAL_PROFILE_ID = "local-test-player";

    public Action<bool> OnSignedIn;
    public Action<string> OnTokenObtained;
    public Action<IUserProfile[]> OnFriendsLoaded;

    private bool _signedIn;

    public string Token { get; private set; }

    public void SignIn()
    {
        UnityRuntime.RunLater(() =>
        {
            _signedIn = true;
            Debug.Log("QuickGoogleLogin: signed in as " + LOCAL_PROFILE_ID);
            if (OnSignedIn != null) OnSignedIn(true);
        });
    }

    public void LoadFriends()
    {
        UnityRuntime.RunLater(() =>
        {
            if (!_signedIn)
            {
                Debug.LogWarning("QuickGoogleLogin: LoadFriends before sign-in.");
                return;
            }
            if (OnFriendsLoaded != null) OnFriendsLoaded(new IUserProfile[0]);
        });
    }

    public void GetToken()
    {
        UnityRuntime.RunLater(() =>
        {
            if (!_signedIn)
            {
                Debug.LogWarning("QuickGoogleLogin: GetToken before sign-in.");
                return;
            }
            Token = "local-google-token:" + LOCAL_PROFILE_ID;
            // Google's token check, which PlayFab asks on LoginWithGoogleAccount, knows the tokens Google issued.
            PlayFab.Server.PlayFabServer.RegisterGoogleToken(Token, LOCAL_PROFILE_ID);
            if (OnTokenObtained != null) OnTokenObtained(Token);
        });
    }
}
