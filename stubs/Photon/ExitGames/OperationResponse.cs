// Stand-in for Photon PUN classic (ExitGames.Client.Photon.OperationResponse, from Photon's client library):
// a server's answer to an operation. The in-process server runs no web RPCs, so none is ever made; the type
// exists for the OnWebRpcResponse callback that the game overrides.
namespace ExitGames.Client.Photon
{
    public class OperationResponse
    {
    }
}
