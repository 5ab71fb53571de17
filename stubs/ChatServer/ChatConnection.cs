// Stands in for a client's network session with the game's chat server: calls go in, answers come back as JSON text.
using System.Collections.Generic;
using System.Text.Json;

namespace ChatService
{
    public class ChatConnection
    {
        readonly ChatServer server;
        internal readonly ChatServer.Member member;
        readonly Queue<string> inbox = new Queue<string>();

        internal ChatConnection(ChatServer server, ChatServer.Member member)
        {
            this.server = server;
            this.member = member;
            IsOpen = true;
        }

        public bool IsOpen { get; private set; }

        /// The next answer from the server, oldest first.
        public bool Receive(out string json)
        {
            json = inbox.Count > 0 ? inbox.Dequeue() : null;
            return json != null;
        }

        public void Join(string room) { if (IsOpen) server.Join(this, room); }
        public void Leave(int roomId) { if (IsOpen) server.Leave(this, roomId); }
        public void Send(int roomId, string text, string fishType, int weight, int rarity) { if (IsOpen) server.Send(this, roomId, text, fishType, weight, rarity); }
        public void SetIgnored(int playerId, string name, string socialId, bool ignored) { if (IsOpen) server.SetIgnored(this, playerId, name, socialId, ignored); }
        public void Report(int playerId, string message) { if (IsOpen) server.Report(this, playerId, message); }
        public void EnterSpot(int spotId, int locationId) { if (IsOpen) server.EnterSpot(this, spotId, locationId); }

        /// Closed by the client: what was not read yet is dropped.
        public void Close()
        {
            if (!IsOpen) return;
            server.Close(this);
            IsOpen = false;
            inbox.Clear();
        }

        internal void Push(Dictionary<string, object> message)
        {
            if (IsOpen) inbox.Enqueue(JsonSerializer.Serialize(message));
        }

        /// Closed by the server: the notice already queued can still be read.
        internal void Drop()
        {
            IsOpen = false;
        }
    }
}
