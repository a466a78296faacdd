// Stand-in for Photon Chat (ExitGames.Client.Photon.Chat.ChatClient): a client of the in-process chat server
// (ChatServer). Requests reach the server at once; what the server sends back (connected, subscribed, messages,
// statuses, disconnected) waits in the client's queue and reaches the listener on the client's next Service().
// The client identifies with the same AuthenticationValues as PUN (its UserId).
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon.Chat
{
    public class ChatClient
    {
        readonly IChatClientListener listener;
        readonly Queue<Action> incoming = new Queue<Action>();
        // Raised on every connect and disconnect: what was sent to an earlier connection is not handed on.
        int connection;

        public ChatClient(IChatClientListener listener)
        {
            this.listener = listener;
            State = ChatState.Uninitialized;
            PublicChannels = new Dictionary<string, ChatChannel>();
            PrivateChannels = new Dictionary<string, ChatChannel>();
        }

        internal ChatState State { get; set; }
        internal string UserId { get; private set; }
        public Dictionary<string, ChatChannel> PublicChannels { get; private set; }
        public Dictionary<string, ChatChannel> PrivateChannels { get; private set; }

        internal bool CanChat
        {
            get { return State == ChatState.ConnectedToFrontEnd; }
        }

        /// <summary>
        /// The appVersion argument is ignored in this stub, unlike Photon Chat, which keeps clients
        /// with different app versions apart so that they never meet.
        /// </summary>
        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            if (State != ChatState.Uninitialized && State != ChatState.Disconnected)
            {
                listener.DebugReturn(DebugLevel.WARNING, "Connect() failed: the client is already connected or connecting. State: " + State);
                return false;
            }
            if (string.IsNullOrEmpty(appId))
            {
                listener.DebugReturn(DebugLevel.ERROR, "Connect() failed: an AppId is required.");
                return false;
            }
            if (authValues == null || string.IsNullOrEmpty(authValues.UserId))
            {
                listener.DebugReturn(DebugLevel.ERROR, "Connect() failed: the AuthenticationValues need a UserId.");
                return false;
            }

            UserId = authValues.UserId;
            State = ChatState.ConnectingToFrontEnd;
            connection++;
            incoming.Clear();
            // The server takes the client in once the connection is up (the first Service after this).
            Receive(() =>
            {
                ChatServer.Connect(this);
                State = ChatState.ConnectedToFrontEnd;
                listener.OnChatStateChange(State);
                listener.OnConnected();
            });
            return true;
        }

        // Hands the listener everything the server has sent since the last call.
        public void Service()
        {
            int count = incoming.Count;
            int current = connection;
            for (int i = 0; i < count && incoming.Count > 0 && current == connection; i++)
            {
                incoming.Dequeue()();
            }
        }

        public void Disconnect()
        {
            if (State == ChatState.Uninitialized || State == ChatState.Disconnected || State == ChatState.Disconnecting)
            {
                return;
            }

            State = ChatState.Disconnecting;
            connection++;
            incoming.Clear();
            ChatServer.Disconnect(this);
            Receive(() =>
            {
                State = ChatState.Disconnected;
                listener.OnChatStateChange(State);
                listener.OnDisconnected();
            });
        }

        public bool Subscribe(string[] channels)
        {
            if (!CheckCanChat("Subscribe") || channels == null || channels.Length == 0)
            {
                return false;
            }

            ChatServer.Subscribe(this, channels);
            var results = new bool[channels.Length];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = true;
            }
            Receive(() =>
            {
                foreach (string channel in channels)
                {
                    if (!PublicChannels.ContainsKey(channel))
                    {
                        PublicChannels.Add(channel, new ChatChannel(channel));
                    }
                }
                listener.OnSubscribed(channels, results);
            });
            return true;
        }

        public bool Unsubscribe(string[] channels)
        {
            if (!CheckCanChat("Unsubscribe") || channels == null || channels.Length == 0)
            {
                return false;
            }

            ChatServer.Unsubscribe(this, channels);
            Receive(() =>
            {
                foreach (string channel in channels)
                {
                    PublicChannels.Remove(channel);
                }
                listener.OnUnsubscribed(channels);
            });
            return true;
        }

        public bool PublishMessage(string channelName, object message)
        {
            if (!CheckCanChat("PublishMessage"))
            {
                return false;
            }
            if (!ChatServer.IsSubscribed(this, channelName))
            {
                listener.DebugReturn(DebugLevel.ERROR, "PublishMessage() failed: not subscribed to channel '" + channelName + "'.");
                return false;
            }

            ChatServer.Publish(this, channelName, message);
            return true;
        }

        public bool SendPrivateMessage(string target, object message)
        {
            if (!CheckCanChat("SendPrivateMessage"))
            {
                return false;
            }
            if (string.IsNullOrEmpty(target))
            {
                listener.DebugReturn(DebugLevel.ERROR, "SendPrivateMessage() failed: a target user is required.");
                return false;
            }

            ChatServer.SendPrivate(this, target, message);
            return true;
        }

        public bool SetOnlineStatus(int status, object message)
        {
            if (!CheckCanChat("SetOnlineStatus"))
            {
                return false;
            }

            ChatServer.SetStatus(this, status, message);
            return true;
        }

        public bool AddFriends(string[] friends)
        {
            if (!CheckCanChat("AddFriends") || friends == null || friends.Length == 0)
            {
                return false;
            }

            ChatServer.AddFriends(this, friends);
            return true;
        }

        public bool RemoveFriends(string[] friends)
        {
            if (!CheckCanChat("RemoveFriends") || friends == null || friends.Length == 0)
            {
                return false;
            }

            ChatServer.RemoveFriends(this, friends);
            return true;
        }

        bool CheckCanChat(string operation)
        {
            if (CanChat)
            {
                return true;
            }
            listener.DebugReturn(DebugLevel.ERROR, operation + "() failed: the client is not connected. State: " + State);
            return false;
        }

        // The server sends something to this client; it arrives on the next Service().
        internal void Receive(Action arrival)
        {
            incoming.Enqueue(arrival);
        }

        internal void ReceiveMessage(string channelName, string sender, object message)
        {
            Receive(() => listener.OnGetMessages(channelName, new[] { sender }, new[] { message }));
        }

        internal void ReceivePrivateMessage(string channelName, string sender, object message)
        {
            Receive(() =>
            {
                if (!PrivateChannels.ContainsKey(channelName))
                {
                    PrivateChannels.Add(channelName, new ChatChannel(channelName));
                }
                listener.OnPrivateMessage(sender, message, channelName);
            });
        }

        internal void ReceiveStatus(string user, int status, bool gotMessage, object message)
        {
            Receive(() => listener.OnStatusUpdate(user, status, gotMessage, message));
        }

        // The server has let this client go (ChatServer.Reset).
        internal void Drop()
        {
            connection++;
            incoming.Clear();
            State = ChatState.Disconnected;
        }
    }
}
