// Stand-in for the SmartFoxServer 2X protocol: a small loopback TCP protocol between the client
// stand-in (SmartFox.cs) and the stand-in server (StandInServer.cs), so that game processes share
// one server. Not the real SmartFox protocol. Frames are a length-prefixed byte block, first byte
// the kind: client to server L login, X extension, J join room, V leave room, D disconnect;
// server to client E event, G log line, A "request handled" (sent after each request and on connect).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Logging;
using Sfs2X.Requests;

namespace Sfs2X.Util
{
    internal static class Wire
    {
        public const byte LOGIN = (byte)'L', EXTENSION = (byte)'X', JOIN = (byte)'J', LEAVE = (byte)'V',
            DISCONNECT = (byte)'D', EVENT = (byte)'E', LOG = (byte)'G', ACK = (byte)'A';

        // ---- frames

        public static byte[] Frame(byte kind, Action<BinaryWriter> body)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms, Encoding.UTF8);
            w.Write(0);
            w.Write(kind);
            if (body != null)
            {
                body(w);
            }
            w.Flush();
            byte[] frame = ms.ToArray();
            BitConverter.GetBytes(frame.Length - 4).CopyTo(frame, 0);
            return frame;
        }

        /// <summary>The next frame's bytes (kind first), or null at the end of the stream.</summary>
        public static byte[] ReadFrame(Stream s)
        {
            byte[] len = ReadExactly(s, 4);
            return len == null ? null : ReadExactly(s, BitConverter.ToInt32(len, 0));
        }

        private static byte[] ReadExactly(Stream s, int n)
        {
            byte[] buf = new byte[n];
            int got = 0;
            while (got < n)
            {
                int r = s.Read(buf, got, n - got);
                if (r <= 0)
                {
                    return null;
                }
                got += r;
            }
            return buf;
        }

        public static BinaryReader Reader(byte[] frame)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(frame), Encoding.UTF8);
            r.ReadByte();
            return r;
        }

        private static void Str(BinaryWriter w, string s)
        {
            w.Write(s != null);
            if (s != null)
            {
                w.Write(s);
            }
        }

        private static string Str(BinaryReader r)
        {
            return r.ReadBoolean() ? r.ReadString() : null;
        }

        // ---- SFSObject / SFSArray values

        private static void Data(BinaryWriter w, SFSDataWrapper d)
        {
            w.Write((byte)d.Type);
            // Only these nine SFSDataType values carry a payload here. Any other type writes just
            // its type byte, and Data(BinaryReader) then reads it back with a null value, whereas
            // the SmartFox protocol carries every SFSDataType.
            switch (d.Type)
            {
                case SFSDataType.BOOL: w.Write((bool)d.Data); break;
                case SFSDataType.BYTE: w.Write((byte)d.Data); break;
                case SFSDataType.INT: w.Write((int)d.Data); break;
                case SFSDataType.UTF_STRING: w.Write((string)d.Data); break;
                case SFSDataType.BOOL_ARRAY:
                    w.Write(((bool[])d.Data).Length);
                    foreach (bool b in (bool[])d.Data) w.Write(b);
                    break;
                case SFSDataType.INT_ARRAY:
                    w.Write(((int[])d.Data).Length);
                    foreach (int i in (int[])d.Data) w.Write(i);
                    break;
                case SFSDataType.UTF_STRING_ARRAY:
                    w.Write(((string[])d.Data).Length);
                    foreach (string s in (string[])d.Data) Str(w, s);
                    break;
                case SFSDataType.SFS_ARRAY: Array(w, (SFSArray)d.Data); break;
                case SFSDataType.SFS_OBJECT: Object(w, (SFSObject)d.Data); break;
            }
        }

        private static SFSDataWrapper Data(BinaryReader r)
        {
            SFSDataType t = (SFSDataType)r.ReadByte();
            object v = null;
            int n;
            switch (t)
            {
                case SFSDataType.BOOL: v = r.ReadBoolean(); break;
                case SFSDataType.BYTE: v = r.ReadByte(); break;
                case SFSDataType.INT: v = r.ReadInt32(); break;
                case SFSDataType.UTF_STRING: v = r.ReadString(); break;
                case SFSDataType.BOOL_ARRAY:
                    bool[] ba = new bool[r.ReadInt32()];
                    for (n = 0; n < ba.Length; n++) ba[n] = r.ReadBoolean();
                    v = ba;
                    break;
                case SFSDataType.INT_ARRAY:
                    int[] ia = new int[r.ReadInt32()];
                    for (n = 0; n < ia.Length; n++) ia[n] = r.ReadInt32();
                    v = ia;
                    break;
                case SFSDataType.UTF_STRING_ARRAY:
                    string[] sa = new string[r.ReadInt32()];
                    for (n = 0; n < sa.Length; n++) sa[n] = Str(r);
                    v = sa;
                    break;
                case SFSDataType.SFS_ARRAY: v = Array(r); break;
                case SFSDataType.SFS_OBJECT: v = Object(r); break;
            }
            return new SFSDataWrapper(t, v);
        }

        public static void Object(BinaryWriter w, SFSObject o)
        {
            w.Write(o != null);
            if (o == null)
            {
                return;
            }
            w.Write(o.Entries.Count);
            foreach (var kv in o.Entries)
            {
                w.Write(kv.Key);
                Data(w, kv.Value);
            }
        }

        public static SFSObject Object(BinaryReader r)
        {
            if (!r.ReadBoolean())
            {
                return null;
            }
            SFSObject o = new SFSObject();
            for (int n = r.ReadInt32(); n > 0; n--)
            {
                string key = r.ReadString();
                o.Entries[key] = Data(r);
            }
            return o;
        }

        private static void Array(BinaryWriter w, SFSArray a)
        {
            w.Write(a.Entries.Count);
            foreach (SFSDataWrapper d in a.Entries) Data(w, d);
        }

        private static SFSArray Array(BinaryReader r)
        {
            SFSArray a = new SFSArray();
            for (int n = r.ReadInt32(); n > 0; n--) a.Entries.Add(Data(r));
            return a;
        }

        // ---- requests (client to server); rooms travel as their ids

        public static byte[] Request(IRequest request)
        {
            if (request is LoginRequest)
            {
                LoginRequest l = (LoginRequest)request;
                return Frame(LOGIN, w => { Str(w, l.UserName); Str(w, l.Password); Str(w, l.ZoneName); Object(w, l.Parameters as SFSObject); });
            }
            if (request is ExtensionRequest)
            {
                ExtensionRequest x = (ExtensionRequest)request;
                return Frame(EXTENSION, w => { Str(w, x.ExtCmd); Object(w, x.Parameters as SFSObject); w.Write(x.Room != null ? x.Room.Id : -1); });
            }
            if (request is JoinRoomRequest)
            {
                JoinRoomRequest j = (JoinRoomRequest)request;
                return Frame(JOIN, w => { w.Write(j.Id is int); if (j.Id is int) w.Write((int)j.Id); else Str(w, j.Id as string); Str(w, j.Password); });
            }
            if (request is LeaveRoomRequest)
            {
                LeaveRoomRequest v = (LeaveRoomRequest)request;
                return Frame(LEAVE, w => w.Write(v.Room != null ? v.Room.Id : -1));
            }
            // Any other request type gives no frame here, whereas the SmartFox client sends every
            // request type to its server.
            return null;
        }

        /// <summary>The request a client frame holds, its room ids looked up with findRoom; null for a disconnect.</summary>
        public static IRequest Request(byte[] frame, Func<int, Room> findRoom)
        {
            BinaryReader r = Reader(frame);
            switch (frame[0])
            {
                case LOGIN:
                    return new LoginRequest(Str(r), Str(r), Str(r), Object(r));
                case EXTENSION:
                    string cmd = Str(r);
                    SFSObject p = Object(r);
                    int room = r.ReadInt32();
                    return new ExtensionRequest(cmd, p, room < 0 ? null : findRoom(room) ?? new Room(room, null, null, false));
                case JOIN:
                    object id = r.ReadBoolean() ? (object)r.ReadInt32() : Str(r);
                    return new JoinRoomRequest(id, Str(r));
                case LEAVE:
                    int leave = r.ReadInt32();
                    return new LeaveRoomRequest(leave < 0 ? null : findRoom(leave) ?? new Room(leave, null, null, false));
            }
            return null;
        }

        // ---- events (server to client)

        private const byte V_NULL = 0, V_BOOL = 1, V_SHORT = 2, V_INT = 3, V_STRING = 4, V_USER = 5, V_ROOM = 6,
            V_OBJECT = 7, V_LIST = 8, V_ARRAY = 9;

        private static void Value(BinaryWriter w, object v)
        {
            if (v is bool) { w.Write(V_BOOL); w.Write((bool)v); }
            else if (v is short) { w.Write(V_SHORT); w.Write((short)v); }
            else if (v is int) { w.Write(V_INT); w.Write((int)v); }
            else if (v is string) { w.Write(V_STRING); w.Write((string)v); }
            else if (v is User) { w.Write(V_USER); UserData(w, (User)v); }
            else if (v is Room) { w.Write(V_ROOM); RoomData(w, (Room)v); }
            else if (v is SFSObject) { w.Write(V_OBJECT); Object(w, (SFSObject)v); }
            else if (v is SFSArray) { w.Write(V_ARRAY); Array(w, (SFSArray)v); }
            else if (v is ArrayList)
            {
                w.Write(V_LIST);
                w.Write(((ArrayList)v).Count);
                foreach (object o in (ArrayList)v) Value(w, o);
            }
            else w.Write(V_NULL);
        }

        private static void UserData(BinaryWriter w, User u)
        {
            // Only a user's id and name travel, so user variables and other user state are not
            // carried across as they are in SmartFox. Mirror.UserData also keeps the first name it
            // saw for an id.
            w.Write(u.Id);
            w.Write(u.Name);
        }

        /// <summary>A room with its state at the time of the event: group, variables and users.</summary>
        private static void RoomData(BinaryWriter w, Room room)
        {
            w.Write(room.Id);
            Str(w, room.Name);
            Str(w, room.GroupId);
            w.Write(room.IsGame);
            List<RoomVariable> vars = room.VariableListCopy();
            w.Write(vars.Count);
            foreach (RoomVariable v in vars)
            {
                w.Write(v.Name);
                Value(w, ((SFSUserVariable)v).Value);
            }
            List<User> users = room.UserListCopy();
            w.Write(users.Count);
            foreach (User u in users) UserData(w, u);
        }

        public static byte[] Event(BaseEvent evt, List<Room> rooms)
        {
            return Frame(EVENT, w =>
            {
                w.Write(evt.Type);
                w.Write(evt.Params.Count);
                foreach (var kv in evt.Params)
                {
                    w.Write(kv.Key);
                    Value(w, kv.Value);
                }
                w.Write(rooms != null ? rooms.Count : 0);
                if (rooms != null)
                {
                    foreach (Room room in rooms) RoomData(w, room);
                }
            });
        }

        public static byte[] Log(LogLevel level, string message)
        {
            return Frame(LOG, w => { w.Write((int)level); Str(w, message); });
        }

        public static void Log(byte[] frame, out LogLevel level, out string message)
        {
            BinaryReader r = Reader(frame);
            level = (LogLevel)r.ReadInt32();
            message = Str(r);
        }

        /// <summary>
        /// A client's copies of the server's users and rooms, by id: the same copy stands for the same
        /// user or room in every event, and each event that carries a room updates its copy.
        /// </summary>
        public sealed class Mirror
        {
            private readonly Dictionary<int, User> m_users = new Dictionary<int, User>();
            private readonly Dictionary<int, Room> m_rooms = new Dictionary<int, Room>();

            private object Value(BinaryReader r)
            {
                switch (r.ReadByte())
                {
                    case V_BOOL: return r.ReadBoolean();
                    case V_SHORT: return r.ReadInt16();
                    case V_INT: return r.ReadInt32();
                    case V_STRING: return r.ReadString();
                    case V_USER: return UserData(r);
                    case V_ROOM: return RoomData(r);
                    case V_OBJECT: return Object(r);
                    case V_ARRAY: return Array(r);
                    case V_LIST:
                        ArrayList list = new ArrayList();
                        for (int n = r.ReadInt32(); n > 0; n--) list.Add(Value(r));
                        return list;
                }
                return null;
            }

            private User UserData(BinaryReader r)
            {
                int id = r.ReadInt32();
                string name = r.ReadString();
                User u;
                if (!m_users.TryGetValue(id, out u))
                {
                    u = new User(id, name);
                    m_users[id] = u;
                }
                return u;
            }

            private Room RoomData(BinaryReader r)
            {
                int id = r.ReadInt32();
                string name = Str(r);
                string group = Str(r);
                bool isGame = r.ReadBoolean();
                Room room;
                if (!m_rooms.TryGetValue(id, out room))
                {
                    room = new Room(id, name, group, isGame);
                    m_rooms[id] = room;
                }
                room.SetGroupId(group);
                for (int n = r.ReadInt32(); n > 0; n--)
                {
                    string var = r.ReadString();
                    room.SetVariable(new SFSRoomVariable(var, Value(r)));
                }
                List<User> users = new List<User>();
                for (int n = r.ReadInt32(); n > 0; n--) users.Add(UserData(r));
                foreach (User u in room.UserListCopy())
                {
                    if (!users.Contains(u)) room.RemoveUser(u);
                }
                foreach (User u in users) room.AddUser(u);
                return room;
            }

            /// <summary>The event of a frame, and the room list that comes with a login.</summary>
            public SFSEvent Event(byte[] frame, out List<Room> rooms)
            {
                lock (this)
                {
                    BinaryReader r = Reader(frame);
                    string type = r.ReadString();
                    Dictionary<string, object> args = new Dictionary<string, object>();
                    for (int n = r.ReadInt32(); n > 0; n--)
                    {
                        string key = r.ReadString();
                        args[key] = Value(r);
                    }
                    rooms = new List<Room>();
                    for (int n = r.ReadInt32(); n > 0; n--) rooms.Add(RoomData(r));
                    return new SFSEvent(type, args);
                }
            }
        }
    }
}
