// Stand-in for Photon PUN classic (DisconnectCause): why a connection failed or was lost. The in-process server
// neither refuses nor drops a connection, so no cause is ever raised; the type is the parameter of the
// OnConnectionFail / OnFailedToConnectToPhoton callbacks the game overrides.
public enum DisconnectCause
{
}
