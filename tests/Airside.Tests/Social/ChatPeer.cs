using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;
using UnityEngine;

namespace Airside.Tests.Social
{
    /// <summary>
    /// Another player's chat connection (a second Photon Chat client in this process): it subscribes
    /// to the channels given, keeps what reaches it, and is serviced each frame by the engine.
    /// </summary>
    public class ChatPeer : MonoBehaviour, IChatClientListener
    {
        public ChatClient Client { get; private set; }
        public readonly List<KeyValuePair<string, byte[]>> PrivateMessages = new List<KeyValuePair<string, byte[]>>();
        public readonly List<KeyValuePair<string, byte[]>> ChannelMessages = new List<KeyValuePair<string, byte[]>>();
        public readonly List<KeyValuePair<string, byte[]>> Statuses = new List<KeyValuePair<string, byte[]>>();
        public bool IsSubscribed { get; private set; }
        private string[] _channels;
        private string _userId;

        public static ChatPeer Connect(string userId, params string[] channels)
        {
            GameObject go = new GameObject("ChatPeer " + userId);
            DontDestroyOnLoad(go);
            ChatPeer peer = go.AddComponent<ChatPeer>();
            peer._channels = channels;
            peer._userId = userId;
            peer.Client = new ChatClient(peer);
            peer.Client.Connect("peer-app", "1.0", new AuthenticationValues { UserId = userId });
            return peer;
        }

        /// <summary>The last private message of that type, or null.</summary>
        public T LastPrivate<T>() where T : CommMessageBase, new()
        {
            for (int i = PrivateMessages.Count - 1; i >= 0; i--)
            {
                T message = CommUtil.DeserializeMessage<T>(PrivateMessages[i].Value);
                if (message != null)
                {
                    return message;
                }
            }
            return null;
        }

        private void Update()
        {
            Client.Service();
        }

        public void OnConnected()
        {
            if (_channels.Length > 0)
            {
                Client.Subscribe(_channels);
            }
            else
            {
                IsSubscribed = true;
            }
        }

        public void OnSubscribed(string[] channels, bool[] results)
        {
            IsSubscribed = true;
        }

        public void OnGetMessages(string channelName, string[] senders, object[] messages)
        {
            for (int i = 0; i < messages.Length; i++)
            {
                ChannelMessages.Add(new KeyValuePair<string, byte[]>(channelName, (byte[])messages[i]));
            }
        }

        public void OnPrivateMessage(string sender, object message, string channelName)
        {
            // What this peer sent comes back to it too; only what others send is kept.
            if (sender == _userId)
            {
                return;
            }
            PrivateMessages.Add(new KeyValuePair<string, byte[]>(sender, (byte[])message));
        }

        public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
        {
            Statuses.Add(new KeyValuePair<string, byte[]>(user, message as byte[]));
        }

        public void DebugReturn(DebugLevel level, string message) { }
        public void OnDisconnected() { }
        public void OnChatStateChange(ChatState state) { }
        public void OnUnsubscribed(string[] channels) { }
    }
}
