// Stand-in for Photon Chat (ExitGames.Client.Photon.Chat.IChatClientListener, ChatState, ChatChannel): what a
// ChatClient tells its owner, the client's connection state, and a channel the client is in.
using ExitGames.Client.Photon;

namespace ExitGames.Client.Photon.Chat
{
    public interface IChatClientListener
    {
        void DebugReturn(DebugLevel level, string message);
        void OnDisconnected();
        void OnConnected();
        void OnChatStateChange(ChatState state);
        void OnGetMessages(string channelName, string[] senders, object[] messages);
        void OnPrivateMessage(string sender, object message, string channelName);
        void OnSubscribed(string[] channels, bool[] results);
        void OnUnsubscribed(string[] channels);
        void OnStatusUpdate(string user, int status, bool gotMessage, object message);
    }

    public enum ChatState
    {
        Uninitialized,
        ConnectingToFrontEnd,
        ConnectedToFrontEnd,
        Disconnecting,
        Disconnected
    }

    public class ChatChannel
    {
        public ChatChannel(string name)
        {
            Name = name;
        }

        public readonly string Name;
    }
}
