using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;

namespace Airside.Tests
{
    /// <summary>
    /// Another player's chat client in the same chat service (or another session of this player's
    /// account): it hears the channels given (named without the environment prefix, as "Alpha"),
    /// its private messages and the online statuses that reach it, and sends what that player's
    /// game would send.
    /// </summary>
    public sealed class ChatPeer : IChatClientListener
    {
        public readonly string Id;
        readonly ChatClient _client;
        readonly List<KeyValuePair<string, byte[]>> _public = new List<KeyValuePair<string, byte[]>>();
        readonly List<byte[]> _private = new List<byte[]>();
        readonly List<byte[]> _statuses = new List<byte[]>();

        public ChatPeer(string id, params string[] channels)
        {
            Id = id;
            _client = new ChatClient(this);
            _client.Connect("peer", "1.0", new AuthenticationValues { UserId = id });
            _client.Service();
            if (channels.Length > 0)
            {
                _client.Subscribe(channels.Select(Channel).ToArray());
                _client.Service();
            }
        }

        static string Channel(string name) => GameSettings.COMM_MANAGER_CHANNEL_PREFIX + name;

        /// <summary>Messages of that type this peer has been sent privately by others (oldest first).</summary>
        public List<T> Private<T>() where T : CommMessageBase, new()
        {
            _client.Service();
            return _private.Select(CommUtil.DeserializeMessage<T>).Where(m => m != null).ToList();
        }

        /// <summary>Messages of that type others sent on its channels, or on the one named (oldest first).</summary>
        public List<T> Public<T>(string channel = null) where T : CommMessageBase, new()
        {
            _client.Service();
            return _public.Where(m => channel == null || m.Key == Channel(channel))
                .Select(m => CommUtil.DeserializeMessage<T>(m.Value)).Where(m => m != null).ToList();
        }

        /// <summary>The online statuses of that type that reached it (oldest first).</summary>
        public List<T> Statuses<T>() where T : CommStatusBase, new()
        {
            _client.Service();
            return _statuses.Where(s => s != null).Select(CommUtil.DeserializedStatus<T>).Where(s => s != null).ToList();
        }

        public void Publish(string channel, CommMessageBase message) => _client.PublishMessage(Channel(channel), message.Serialize());

        public void Tell(string userId, CommMessageBase message) => _client.SendPrivateMessage(userId, message.Serialize());

        public void SetOnlineStatus(CommStatusBase status) => _client.SetOnlineStatus((int)CommConstants.Status.Online, status.Serialize());

        public void OnGetMessages(string channelName, string[] senders, object[] messages)
        {
            for (int i = 0; i < messages.Length; i++)
            {
                if (senders[i] != Id && messages[i] is byte[] bytes)
                {
                    _public.Add(new KeyValuePair<string, byte[]>(channelName, bytes));
                }
            }
        }

        public void OnPrivateMessage(string sender, object message, string channelName)
        {
            // What this peer sends comes back to it too; only what others send is kept.
            if (sender != Id && message is byte[] bytes)
            {
                _private.Add(bytes);
            }
        }

        public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
        {
            _statuses.Add(message as byte[]);
        }

        public void DebugReturn(DebugLevel level, string message) { }
        public void OnDisconnected() { }
        public void OnConnected() { }
        public void OnChatStateChange(ChatState state) { }
        public void OnSubscribed(string[] channels, bool[] results) { }
        public void OnUnsubscribed(string[] channels) { }
    }
}
