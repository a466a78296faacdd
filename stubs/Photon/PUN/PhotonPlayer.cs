// Stand-in for Photon PUN classic (PhotonPlayer): a client in a room, known by its actor number (ID).
public class PhotonPlayer
{
    internal PhotonPlayer(bool isLocal, int id, string name, string userId)
    {
        this.isLocal = isLocal;
        ID = id;
        this.name = name;
        UserId = userId;
    }

    // The actor number in the current room; -1 while the client is in no room.
    public int ID { get; internal set; }
    public string name { get; internal set; }
    public string UserId { get; internal set; }
    public bool isLocal { get; private set; }

    public string ToStringFull()
    {
        return string.Format("#{0:00} '{1}' UserId: {2}{3}", ID, name, UserId, isLocal ? " (local)" : string.Empty);
    }

    public override string ToString()
    {
        return string.Format("#{0:00} '{1}'", ID, name);
    }
}
