// Stand-in for Photon PUN classic (ExitGames.Client.Photon.Hashtable, from Photon's client library): the
// key/value table of room and player properties.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
    }
}
