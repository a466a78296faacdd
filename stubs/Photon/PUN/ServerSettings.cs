// Stand-in for Photon PUN classic (ServerSettings, PhotonNetwork.PhotonServerSettings, CloudRegionCode): the
// connection settings ConnectUsingSettings uses. Here they name the in-process server.
public class ServerSettings
{
    public string AppID = "local-photon-app";
    public CloudRegionCode PreferredRegion = CloudRegionCode.local;
}

public enum CloudRegionCode
{
    // The in-process server (PhotonServer) of this machine.
    local
}
