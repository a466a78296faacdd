using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;

namespace Airside.Tests.Vehicles
{
    /// <summary>Another player's chat client on the shard channel: hears what the shard hears and talks to it.</summary>
    class Peer : IChatClientListener
    {
        readonly ChatClient _client;
        readonly List<byte[]> _heard = new List<byte[]>();
        readonly List<byte[]> _told = new List<byte[]>();

        public Peer(string id)
        {
            Id = id;
            _client = new ChatClient(this);
            _client.Connect("app", "1.0", new AuthenticationValues { UserId = id });
            _client.Service();
            _client.Subscribe(new[] { ShardChannel });
            _client.Service();
        }

        public string Id { get; private set; }

        static string ShardChannel
        {
            get { return GameSettings.COMM_MANAGER_CHANNEL_PREFIX + ShardManager.Instance.CurrentShardName; }
        }

        public void Publish(CommMessageBase message)
        {
            _client.PublishMessage(ShardChannel, message.Serialize());
        }

        public void Tell(CommMessageBase message)
        {
            _client.SendPrivateMessage(Airport.Me, message.Serialize());
        }

        /// <summary>The public messages of that type heard so far.</summary>
        public List<T> Heard<T>() where T : CommMessageBase, new()
        {
            _client.Service();
            return _heard.Select(CommUtil.DeserializeMessage<T>).Where(m => m != null).ToList();
        }

        /// <summary>The private messages of that type received so far.</summary>
        public List<T> Told<T>() where T : CommMessageBase, new()
        {
            _client.Service();
            return _told.Select(CommUtil.DeserializeMessage<T>).Where(m => m != null).ToList();
        }

        public void OnGetMessages(string channelName, string[] senders, object[] messages)
        {
            for (int i = 0; i < messages.Length; i++)
            {
                if (senders[i] != Id)
                {
                    _heard.Add((byte[])messages[i]);
                }
            }
        }

        public void OnPrivateMessage(string sender, object message, string channelName)
        {
            if (sender != Id)
            {
                _told.Add((byte[])message);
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
