using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;

namespace Airside.Tests.Airport
{
    /// <summary>
    /// Another player's chat client in the same chat service: it hears the shard and room channels
    /// and its private messages, and sends what that player's game would send.
    /// </summary>
    internal sealed class ChatPeer : IChatClientListener
    {
        public readonly string Id;
        readonly ChatClient _client;
        readonly List<byte[]> _public = new List<byte[]>();
        readonly List<byte[]> _private = new List<byte[]>();

        public ChatPeer(string id, params string[] channels)
        {
            Id = id;
            _client = new ChatClient(this);
            _client.Connect("peer", "1.0", new AuthenticationValues { UserId = id });
            _client.Service();
            _client.Subscribe(channels.Select(c => GameSettings.COMM_MANAGER_CHANNEL_PREFIX + c).ToArray());
            _client.Service();
        }

        /// <summary>Messages of that type this peer has been sent privately (oldest first).</summary>
        public List<T> Private<T>() where T : CommMessageBase, new() => Received<T>(_private);

        /// <summary>Messages of that type heard on its channels (oldest first).</summary>
        public List<T> Public<T>() where T : CommMessageBase, new() => Received<T>(_public);

        List<T> Received<T>(List<byte[]> from) where T : CommMessageBase, new()
        {
            _client.Service();
            return from.Select(CommUtil.DeserializeMessage<T>).Where(m => m != null).ToList();
        }

        public void Publish(string channel, CommMessageBase message) => _client.PublishMessage(GameSettings.COMM_MANAGER_CHANNEL_PREFIX + channel, message.Serialize());

        public void Tell(string userId, CommMessageBase message) => _client.SendPrivateMessage(userId, message.Serialize());

        public void OnGetMessages(string channelName, string[] senders, object[] messages)
        {
            for (int i = 0; i < messages.Length; i++)
            {
                if (senders[i] != Id && messages[i] is byte[] bytes)
                {
                    _public.Add(bytes);
                }
            }
        }

        public void OnPrivateMessage(string sender, object message, string channelName)
        {
            if (sender != Id && message is byte[] bytes)
            {
                _private.Add(bytes);
            }
        }

        public void DebugReturn(DebugLevel level, string message) { }
        public void OnDisconnected() { }
        public void OnConnected() { }
        public void OnChatStateChange(ChatState state) { }
        public void OnSubscribed(string[] channels, bool[] results) { }
        public void OnUnsubscribed(string[] channels) { }
        public void OnStatusUpdate(string user, int status, bool gotMessage, object message) { }
    }
}
