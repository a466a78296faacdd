// Stand-in for Photon Chat (ChatServer: the chat server; not a Photon API): an in-process router between the
// ChatClients of this process. A message published to a channel goes to every subscriber (the sender too); a private message goes to
// every connection of the target user and back to the sender; going online or offline reaches every client that
// has the user as a friend, and a status the user sets reaches them and the user's other connections too (a second
// login of the same account). Tests and the host call Reset between runs.
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon.Chat
{
    public static class ChatServer
    {
        // Offline and Online, as the clients number them.
        const int StatusOffline = 0;
        const int StatusOnline = 2;

        class Connection
        {
            public ChatClient Client;
            public readonly HashSet<string> Channels = new HashSet<string>();
            public readonly HashSet<string> Friends = new HashSet<string>();
            public int Status = StatusOnline;
            public bool HasStatusMessage;
            public object StatusMessage;
        }

        static readonly List<Connection> connections = new List<Connection>();

        public static void Reset()
        {
            foreach (Connection c in connections)
            {
                c.Client.Drop();
            }
            connections.Clear();
        }

        internal static void Connect(ChatClient client)
        {
            Connection connection = Find(client);
            if (connection == null)
            {
                connections.Add(new Connection { Client = client });
            }
            // The user is online: whoever has the user as a friend hears it.
            NotifyStatus(client, StatusOnline, false, null);
        }

        internal static void Disconnect(ChatClient client)
        {
            Connection connection = Find(client);
            if (connection == null)
            {
                return;
            }
            connections.Remove(connection);
            // Offline once the user's last connection is gone.
            if (!connections.Any(c => c.Client.UserId == client.UserId))
            {
                NotifyStatus(client, StatusOffline, false, null);
            }
        }

        internal static void Subscribe(ChatClient client, string[] channels)
        {
            Connection connection = Find(client);
            foreach (string channel in channels)
            {
                connection.Channels.Add(channel);
            }
        }

        internal static void Unsubscribe(ChatClient client, string[] channels)
        {
            Connection connection = Find(client);
            foreach (string channel in channels)
            {
                connection.Channels.Remove(channel);
            }
        }

        internal static bool IsSubscribed(ChatClient client, string channel)
        {
            Connection connection = Find(client);
            return connection != null && connection.Channels.Contains(channel);
        }

        internal static void Publish(ChatClient sender, string channel, object message)
        {
            foreach (Connection c in connections.Where(c => c.Channels.Contains(channel)).ToArray())
            {
                c.Client.ReceiveMessage(channel, sender.UserId, Copy(message));
            }
        }

        internal static void SendPrivate(ChatClient sender, string target, object message)
        {
            string channel = sender.UserId + ":" + target;
            foreach (Connection c in connections.Where(c => c.Client.UserId == target || c.Client == sender).ToArray())
            {
                c.Client.ReceivePrivateMessage(channel, sender.UserId, Copy(message));
            }
        }

        internal static void SetStatus(ChatClient client, int status, object message)
        {
            Connection connection = Find(client);
            connection.Status = status;
            connection.HasStatusMessage = true;
            connection.StatusMessage = message;
            NotifyStatus(client, status, true, message);
        }

        // The client hears at once how the friends that are online are doing.
        internal static void AddFriends(ChatClient client, string[] friends)
        {
            Connection connection = Find(client);
            foreach (string friend in friends)
            {
                if (!connection.Friends.Add(friend))
                {
                    continue;
                }
                Connection friendConnection = connections.LastOrDefault(c => c.Client.UserId == friend && c.Client != client);
                if (friendConnection != null)
                {
                    client.ReceiveStatus(friend, friendConnection.Status, friendConnection.HasStatusMessage, Copy(friendConnection.StatusMessage));
                }
            }
        }

        internal static void RemoveFriends(ChatClient client, string[] friends)
        {
            Connection connection = Find(client);
            foreach (string friend in friends)
            {
                connection.Friends.Remove(friend);
            }
        }

        static void NotifyStatus(ChatClient client, int status, bool gotMessage, object message)
        {
            foreach (Connection c in connections.ToArray())
            {
                if (c.Client == client)
                {
                    continue;
                }
                if (c.Friends.Contains(client.UserId) || gotMessage && c.Client.UserId == client.UserId)
                {
                    c.Client.ReceiveStatus(client.UserId, status, gotMessage, Copy(message));
                }
            }
        }

        static Connection Find(ChatClient client)
        {
            return connections.FirstOrDefault(c => c.Client == client);
        }

        // What goes over the wire arrives as a copy.
        static object Copy(object message)
        {
            var bytes = message as byte[];
            return bytes != null ? bytes.Clone() : message;
        }
    }
}
