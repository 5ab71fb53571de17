// Stands in for the game's chat server: rooms, members, messages, presence, ignore lists and reports, in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ChatService
{
    public class ChatServer
    {
        const int HISTORY_SIZE = 20;
        const int REPORTS_TO_MUTE = 3;
        const int MUTES_TO_BAN = 3;
        static readonly TimeSpan MUTE_TIME = TimeSpan.FromHours(24);

        static ChatServer instance;

        class Room
        {
            public int id;
            public string name;
            public List<ChatConnection> members = new List<ChatConnection>();
            public List<Dictionary<string, object>> history = new List<Dictionary<string, object>>();
        }

        internal class Member
        {
            public int id;
            public string name;
            public string socialId;
            public string language;
            public int spotId;
            public Dictionary<int, Dictionary<string, object>> ignored = new Dictionary<int, Dictionary<string, object>>();
            public HashSet<int> reporters = new HashSet<int>();
            public int mutes;
            public DateTime mutedUntil;
        }

        public class ReportEntry
        {
            public int reporterId;
            public int playerId;
            public string message;
            public DateTime time;
        }

        readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        readonly Dictionary<int, Member> members = new Dictionary<int, Member>();
        readonly List<ChatConnection> connections = new List<ChatConnection>();
        /// The reports received, for the moderators (and a test) to read.
        public readonly List<ReportEntry> reports = new List<ReportEntry>();

        public static ChatServer GetInstance()
        {
            if (instance == null) instance = new ChatServer();
            return instance;
        }

        /// Starts the chat afresh, with no rooms or members (a test's new game).
        public static void Reset() { instance = null; }

        /// Opens a session for a player; an older session of the same player is dropped.
        public ChatConnection Connect(int playerId, string name, string socialId, string language)
        {
            Member m;
            if (!members.TryGetValue(playerId, out m))
            {
                m = new Member { id = playerId };
                members[playerId] = m;
            }
            m.name = name;
            m.socialId = socialId;
            m.language = language;
            m.spotId = 0;

            foreach (ChatConnection old in connections.Where(c => c.member == m).ToList())
            {
                old.Push(Notice("DISCONNECTED"));
                Close(old);
                old.Drop();
            }

            ChatConnection conn = new ChatConnection(this, m);
            connections.Add(conn);
            conn.Push(Notice("CONNECTED"));
            foreach (Dictionary<string, object> entry in m.ignored.Values)
                conn.Push(entry);
            return conn;
        }

        internal void Join(ChatConnection conn, string roomName)
        {
            Room room;
            if (!rooms.TryGetValue(roomName, out room))
            {
                room = new Room { id = rooms.Count + 1, name = roomName };
                rooms[roomName] = room;
            }
            bool isNew = !room.members.Contains(conn);
            if (isNew) room.members.Add(conn);

            Dictionary<string, object> joined = Notice("JOINED");
            joined["room_id"] = room.id;
            joined["message"] = room.name;
            conn.Push(joined);

            foreach (ChatConnection other in room.members)
                conn.Push(Presence(other.member));
            if (isNew)
                foreach (ChatConnection other in room.members.Where(c => c != conn))
                    other.Push(Presence(conn.member));

            foreach (Dictionary<string, object> msg in room.history)
                if (!conn.member.ignored.ContainsKey((int)msg["player_id"]))
                    conn.Push(msg);
        }

        internal void Leave(ChatConnection conn, int roomId)
        {
            Room room = rooms.Values.FirstOrDefault(r => r.id == roomId);
            if (room == null || !room.members.Remove(conn))
            {
                conn.Push(Error("not in room " + roomId));
                return;
            }
            Dictionary<string, object> left = Notice("LEFT");
            left["room_id"] = roomId;
            conn.Push(left);
        }

        /// A text, or a catch when fishType is given. A muted sender gets the MUTED notice instead.
        internal void Send(ChatConnection conn, int roomId, string text, string fishType, int weight, int rarity)
        {
            Member m = conn.member;
            Room room = rooms.Values.FirstOrDefault(r => r.id == roomId);
            if (room == null || !room.members.Contains(conn))
            {
                conn.Push(Error("not in room " + roomId));
                return;
            }

            bool banned = m.mutes >= MUTES_TO_BAN;
            if (banned || m.mutedUntil > DateTime.UtcNow)
            {
                Dictionary<string, object> muted = Notice("MUTED");
                muted["room_id"] = roomId;
                muted["treat_as_cheater"] = banned;
                muted["muted_until"] = new DateTimeOffset(m.mutedUntil).ToUnixTimeSeconds();
                muted["force_open_chat"] = true;
                conn.Push(muted);
                return;
            }

            Dictionary<string, object> msg = Notice(fishType != null ? "CATCH" : "TEXT");
            msg["room_id"] = roomId;
            msg["player_id"] = m.id;
            msg["player_name"] = m.name;
            msg["player_social_id"] = m.socialId;
            msg["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            if (fishType != null)
            {
                msg["fish_type"] = fishType;
                msg["weight"] = weight;
                msg["rarity"] = rarity;
                // The shared catches room reaches every language; readers keep their own language's catches.
                if (room.name == "catches") msg["language"] = m.language;
            }
            else
            {
                msg["message"] = text;
            }

            room.history.Add(msg);
            if (room.history.Count > HISTORY_SIZE) room.history.RemoveAt(0);

            foreach (ChatConnection member in room.members)
                if (!member.member.ignored.ContainsKey(m.id))
                    member.Push(msg);

            // A catch sent to the catches room is passed on to the language rooms, as a line of each.
            if (room.name == "catches")
                foreach (Room lang in rooms.Values.Where(r => r.name.StartsWith("global_")).ToList())
                {
                    Dictionary<string, object> copy = new Dictionary<string, object>(msg);
                    copy["room_id"] = lang.id;
                    lang.history.Add(copy);
                    if (lang.history.Count > HISTORY_SIZE) lang.history.RemoveAt(0);
                    foreach (ChatConnection member in lang.members)
                        if (!member.member.ignored.ContainsKey(m.id))
                            member.Push(copy);
                }
        }

        internal void SetIgnored(ChatConnection conn, int playerId, string name, string socialId, bool ignored)
        {
            if (ignored)
            {
                Dictionary<string, object> entry = Notice("IGNORED");
                entry["player_id"] = playerId;
                entry["player_name"] = name;
                entry["player_social_id"] = socialId;
                conn.member.ignored[playerId] = entry;
            }
            else
            {
                conn.member.ignored.Remove(playerId);
            }
        }

        /// Reports from REPORTS_TO_MUTE different players mute a player for a day; the third mute is for good.
        internal void Report(ChatConnection conn, int playerId, string message)
        {
            Member target;
            if (!members.TryGetValue(playerId, out target) || playerId == conn.member.id)
            {
                conn.Push(Error("cannot report player " + playerId));
                return;
            }
            reports.Add(new ReportEntry { reporterId = conn.member.id, playerId = playerId, message = message, time = DateTime.UtcNow });
            target.reporters.Add(conn.member.id);
            if (target.reporters.Count >= REPORTS_TO_MUTE)
            {
                target.reporters.Clear();
                target.mutes++;
                target.mutedUntil = DateTime.UtcNow + MUTE_TIME;
            }
        }

        internal void EnterSpot(ChatConnection conn, int spotId, int locationId)
        {
            conn.member.spotId = spotId;
            BroadcastPresence(conn.member);
        }

        internal void Close(ChatConnection conn)
        {
            List<ChatConnection> mates = RoomMates(conn);
            foreach (Room room in rooms.Values) room.members.Remove(conn);
            connections.Remove(conn);
            Dictionary<string, object> presence = Presence(conn.member);
            foreach (ChatConnection mate in mates) mate.Push(presence);
        }

        List<ChatConnection> RoomMates(ChatConnection conn)
        {
            return rooms.Values.Where(r => r.members.Contains(conn)).SelectMany(r => r.members).Where(c => c != conn).Distinct().ToList();
        }

        void BroadcastPresence(Member m)
        {
            Dictionary<string, object> presence = Presence(m);
            foreach (ChatConnection conn in connections.Where(c => c.member == m).ToList())
            {
                conn.Push(presence);
                foreach (ChatConnection mate in RoomMates(conn)) mate.Push(presence);
            }
        }

        /// Status 0: offline, 1: online, 2: fishing at a spot.
        Dictionary<string, object> Presence(Member m)
        {
            Dictionary<string, object> p = Notice("PRESENCE");
            p["player_id"] = m.id;
            p["status"] = !connections.Any(c => c.member == m) ? 0 : m.spotId > 0 ? 2 : 1;
            return p;
        }

        static Dictionary<string, object> Error(string text)
        {
            Dictionary<string, object> e = Notice("ERROR");
            e["message"] = text;
            return e;
        }

        static Dictionary<string, object> Notice(string type)
        {
            return new Dictionary<string, object> { { "type", type } };
        }
    }
}
