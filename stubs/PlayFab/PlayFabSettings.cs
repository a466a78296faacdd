// Stand-in for the PlayFab client SDK (PlayFab.PlayFabSettings): the title the client logs in to.
namespace PlayFab
{
    public static class PlayFabSettings
    {
        /// <summary>Sent with each login; the server stand-in accepts only its own title id (Data/PlayFabTitle.json).</summary>
        public static string TitleId;
    }
}
