// Stand-in for Photon Chat (ExitGames.Client.Photon.DebugLevel, from Photon's client library): the level of a
// DebugReturn line.
namespace ExitGames.Client.Photon
{
    public enum DebugLevel : byte
    {
        ERROR = 1,
        WARNING = 2
    }
}
