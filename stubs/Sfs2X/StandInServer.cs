// Stand-in for the SmartFoxServer 2X server with the game's extension: a small server that the
// SmartFox client stand-ins of every game process reach over loopback TCP (Listen; Wire.cs). The
// game's real server extension is not available; this one is written only from what the game's
// scripts send and read. It keeps accounts, sessions, rooms,
// a match queue and a plain battle state (positions, facing, formation, soldiers, turns, days). It
// does not rebuild the game server's battle rules: besides move, facing and formation it offers only
// a plain attack on a neighbouring enemy (L2ArmyCmd), and no strategies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Logging;
using Sfs2X.Requests;

namespace Sfs2X.Util
{
    /// <summary>
    /// Accepts TCP clients on a background thread and serves each connection on its own thread, so
    /// every handler takes the single m_lock before touching shared state; the one-second turn
    /// timer also takes it. Each frame is decoded into a request, dispatched by Handle, and then
    /// answered with an ACK frame. Results reach clients as events queued on that connection's
    /// SmartFox object, which was built around the socket's locked write delegate; some events
    /// carry an action that updates the client's own room and user lists. Login must come before
    /// anything else, a full match queue creates a game room, and the room commands read and change
    /// that game until game over or the last quit removes it.
    /// </summary>
    public sealed class StandInServer
    {
        internal static readonly StandInServer Instance = new StandInServer();

        /// <summary>
        /// Serves SmartFox clients at the port on every local address, on background threads, until
        /// the process ends; returns the port (a free one when 0 is given).
        /// </summary>
        public static int Listen(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.IPv6Any, port);
            listener.Server.DualMode = true;
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient socket = listener.AcceptTcpClient();
                    new Thread(() => Instance.Serve(socket)) { IsBackground = true, Name = "sfs-conn" }.Start();
                }
            }) { IsBackground = true, Name = "sfs-listen" }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>One client's connection: its requests are handled in order, each answered with ACK.</summary>
        private void Serve(TcpClient socket)
        {
            socket.NoDelay = true;
            NetworkStream stream = socket.GetStream();
            object writeLock = new object();
            Action<byte[]> send = frame =>
            {
                lock (writeLock)
                {
                    try
                    {
                        stream.Write(frame, 0, frame.Length);
                    }
                    catch (Exception)
                    {
                    }
                }
            };
            SmartFox client = new SmartFox(send);
            byte[] ack = Wire.Frame(Wire.ACK, null);
            Connect(client);
            send(ack);
            try
            {
                byte[] frame;
                while ((frame = Wire.ReadFrame(stream)) != null)
                {
                    if (frame[0] == Wire.DISCONNECT)
                    {
                        Disconnect(client, ClientDisconnectionReason.MANUAL);
                        send(ack);
                        break;
                    }
                    IRequest request;
                    lock (m_lock)
                    {
                        request = Wire.Request(frame, FindRoom);
                    }
                    Handle(client, request);
                    send(ack);
                }
            }
            catch (Exception)
            {
            }
            Disconnect(client, ClientDisconnectionReason.UNKNOWN);
            socket.Close();
        }

        internal List<Room> RoomListCopy()
        {
            lock (m_lock)
            {
                return new List<Room>(m_rooms);
            }
        }

        // Numbers the scripts imply: 2 "my game" cells, 21x21 battle map, weather values from 1.
        private const int MAX_GAMES_PER_USER = 2;
        private const int MAP_SIZE = 21;
        private const int TURN_SECONDS = 120;
        private const int MAX_DAYS = 30;
        private const int LOBBY_ROOM_SLOTS = 4;
        private const int MIN_PROTOCOL_VERSION = 101;

        // GamePhase and L2ARMYCMD / AtomCmd values as the game's enums number them.
        private const int PHASE_TURN = 2;
        private const int PHASE_GAMEOVER = 3;
        private const int CMD_YIDONG = 0;
        private const int CMD_ZHENXING = 1;
        private const int CMD_FANGXIANG = 2;
        private const int CMD_TONGCHANG = 3;
        private const int CMD_BUZHEN = 30;
        private const int ATOM_MOVE = 1;
        private const int ATOM_ATTACK = 2;
        private const int ATOM_HP_CHANGE = 6;
        private const int ATOM_FORMAT = 4;
        private const int ATOM_DIR = 7;
        private const int ATOM_ACTED = 11;
        private const int DIR_LEFT = 2;
        private const int DIR_RIGHT = 3;

        private sealed class Account
        {
            public string Username;
            public string Password;
            public string Nickname;
            public readonly List<int> GameIds = new List<int>();
        }

        private sealed class Session
        {
            public SmartFox Client;
            public User User;
            public Account Account;
        }

        private sealed class Player
        {
            public string Username;
            public string Nickname;
            public int Pos;
            public bool Attacker;
            public bool Assist;
            public bool Quit;
        }

        private sealed class Army
        {
            public int Id;
            public string Owner;
            public string Name;
            public byte Wu;
            public byte Zhi;
            public int X;
            public int Y;
            public int Dir;
            public int Zx = 1;
            public byte Tili = 100;
            public byte Qili = 100;
            public int Shib = 5000;
            public int Shab = 0;
            public bool Hunluan = false;
            public bool Dead = false;
            public bool Acted;
            public bool Moved;
            public bool Sugong = false;
        }

        private sealed class Game
        {
            public Room Room;
            public int MapId = 1;
            public readonly List<Player> Players = new List<Player>();
            public readonly List<Army> Armies = new List<Army>();
            public int CurIndex;
            public int Phase = PHASE_TURN;
            public int DaysRemain = MAX_DAYS;
            public int MaxDays = MAX_DAYS;
            public int Weather = 1;
            public int WindDir = 0;
            public readonly bool[] Fire = new bool[MAP_SIZE * MAP_SIZE];
            public DateTime TurnDeadline;

            public string CurPlayer
            {
                get { return Players[CurIndex].Username; }
            }

            public Army FindArmy(int id)
            {
                return Armies.Find(a => a.Id == id);
            }
        }

        /// <summary>Rooms made by req.create_room (the older room-list screen).</summary>
        private sealed class LobbyRoom
        {
            public Room Room;
            public readonly List<Player> Players = new List<Player>();
        }

        private readonly object m_lock = new object();
        private readonly Dictionary<SmartFox, Session> m_sessions = new Dictionary<SmartFox, Session>();
        private readonly Dictionary<string, Account> m_accounts = new Dictionary<string, Account>();
        private readonly List<Room> m_rooms = new List<Room>();
        private readonly Dictionary<int, Game> m_games = new Dictionary<int, Game>();
        private readonly Dictionary<int, LobbyRoom> m_lobbyRooms = new Dictionary<int, LobbyRoom>();
        // Match queues by game mode: 0 = 1v1 (2 players), 1 = 2v2 (4 players).
        private readonly List<Account>[] m_queues = { new List<Account>(), new List<Account>() };
        private int m_nextUserId = 1;
        private int m_nextRoomId = 1;
        private int m_nextAccountNo = 1;

        private readonly Timer m_turnTimer;

        private StandInServer()
        {
            m_rooms.Add(new Room(m_nextRoomId++, "hall", "default", false));
            // A turn whose time is up passes to the next player, checked each second.
            m_turnTimer = new Timer(_ =>
            {
                lock (m_lock)
                {
                    foreach (Game g in new List<Game>(m_games.Values))
                    {
                        CheckTurnTimeout(g);
                    }
                }
            }, null, 1000, 1000);
        }

        // ------------------------------------------------------------------ connection

        internal void Connect(SmartFox client)
        {
            lock (m_lock)
            {
                if (!m_sessions.ContainsKey(client))
                {
                    m_sessions[client] = new Session { Client = client };
                }
                Dictionary<string, object> args = new Dictionary<string, object>();
                args["success"] = true;
                client.Enqueue(new SFSEvent(SFSEvent.CONNECTION, args), null);
            }
        }

        internal void Disconnect(SmartFox client, string reason)
        {
            lock (m_lock)
            {
                Session s;
                if (m_sessions.TryGetValue(client, out s))
                {
                    DropSession(s, reason);
                }
            }
        }

        /// <summary>Leaves every room and match queue, forgets the session and tells its client the connection is gone.</summary>
        private void DropSession(Session s, string reason)
        {
            if (s.User != null)
            {
                foreach (Room room in m_rooms.ToArray())
                {
                    LeaveRoom(s, room);
                }
                foreach (List<Account> queue in m_queues)
                {
                    queue.Remove(s.Account);
                }
            }
            m_sessions.Remove(s.Client);
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["reason"] = reason;
            SmartFox client = s.Client;
            client.Enqueue(new SFSEvent(SFSEvent.CONNECTION_LOST, args), client.ApplyConnectionLost);
        }

        internal void Handle(SmartFox client, IRequest request)
        {
            lock (m_lock)
            {
                Session s;
                if (!m_sessions.TryGetValue(client, out s))
                {
                    client.Log(LogLevel.WARN, "Not connected; request dropped: " + request);
                    return;
                }
                if (request is LoginRequest)
                {
                    Login(s, (LoginRequest)request);
                    return;
                }
                if (s.User == null)
                {
                    client.Log(LogLevel.WARN, "Not logged in; request dropped: " + request);
                    return;
                }
                if (request is ExtensionRequest)
                {
                    Extension(s, (ExtensionRequest)request);
                }
                else if (request is JoinRoomRequest)
                {
                    JoinRoom(s, (JoinRoomRequest)request);
                }
                else if (request is LeaveRoomRequest)
                {
                    Room room = ((LeaveRoomRequest)request).Room ?? LastRoomOf(s.User);
                    if (room != null)
                    {
                        LeaveRoom(s, room);
                    }
                }
                else
                {
                    // Only login, extension, join-room and leave-room requests are served here;
                    // any other request type is logged and dropped with no reply or error event.
                    // SmartFoxServer 2X itself also serves other requests, such as public messages
                    // and room variable changes.
                    client.Log(LogLevel.WARN, "Request not supported by the stand-in server: " + request);
                }
            }
        }

        // ------------------------------------------------------------------ login

        private void Login(Session s, LoginRequest req)
        {
            if (s.User != null)
            {
                Dictionary<string, object> err = new Dictionary<string, object>();
                err["errorMessage"] = "Already logged in";
                err["errorCode"] = (short)6;
                s.Client.Enqueue(new SFSEvent(SFSEvent.LOGIN_ERROR, err), null);
                return;
            }

            ISFSObject p = req.Parameters ?? new SFSObject();
            string username = !string.IsNullOrEmpty(req.UserName) ? req.UserName : p.GetUtfString("username");
            string password = p.ContainsKey("password") ? p.GetUtfString("password") : req.Password;
            string nickname = p.GetUtfString("nickname");
            SFSObject data = new SFSObject();

            if (p.ContainsKey("pv") && p.GetInt("pv") < MIN_PROTOCOL_VERSION)
            {
                data.PutInt("err", 2);
                data.PutUtfString("errinfo", "client protocol version too old, please update");
                SendLogin(s, null, data);
                return;
            }

            Account acc;
            if (string.IsNullOrEmpty(username))
            {
                // A new player: the server picks the account name and password, and the client
                // logs in again with them.
                do
                {
                    username = "player" + m_nextAccountNo++;
                } while (m_accounts.ContainsKey(username));
                acc = new Account { Username = username, Password = Guid.NewGuid().ToString("N").Substring(0, 8) };
                m_accounts[username] = acc;
            }
            else if (m_accounts.TryGetValue(username, out acc))
            {
                if (acc.Password != (password ?? string.Empty))
                {
                    data.PutInt("err", 1);
                    data.PutUtfString("errinfo", "wrong password");
                    SendLogin(s, null, data);
                    return;
                }
            }
            else
            {
                // A name this server has not seen (it starts empty each process): take it as given.
                acc = new Account { Username = username, Password = password ?? string.Empty };
                m_accounts[username] = acc;
            }
            acc.Nickname = string.IsNullOrEmpty(nickname) ? (acc.Nickname ?? acc.Username) : nickname;

            // The game drops a client without disconnecting it before logging in anew, so an older
            // session of the same account is ended here.
            foreach (Session other in new List<Session>(m_sessions.Values))
            {
                if (other != s && other.Account == acc)
                {
                    DropSession(other, ClientDisconnectionReason.KICK);
                }
            }

            s.Account = acc;
            s.User = new User(m_nextUserId++, acc.Username);
            data.PutInt("err", 0);
            data.PutUtfString("username", acc.Username);
            data.PutUtfString("password", acc.Password);
            data.PutUtfString("nickname", acc.Nickname);
            SendLogin(s, s.User, data);
        }

        private void SendLogin(Session s, User user, SFSObject data)
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["user"] = user;
            args["data"] = data;
            SmartFox client = s.Client;
            List<Room> rooms = new List<Room>(m_rooms);
            client.Enqueue(new SFSEvent(SFSEvent.LOGIN, args), () =>
            {
                if (user != null)
                {
                    client.ApplyLogin(user, rooms);
                }
            });
        }

        // ------------------------------------------------------------------ rooms

        private Session SessionOf(User user)
        {
            foreach (Session s in m_sessions.Values)
            {
                if (s.User == user)
                {
                    return s;
                }
            }
            return null;
        }

        private Session SessionOf(string username)
        {
            foreach (Session s in m_sessions.Values)
            {
                if (s.User != null && s.User.Name == username)
                {
                    return s;
                }
            }
            return null;
        }

        private Room FindRoom(int id)
        {
            return m_rooms.Find(r => r.Id == id);
        }

        private Room LastRoomOf(User user)
        {
            for (int i = m_rooms.Count - 1; i >= 0; i--)
            {
                if (m_rooms[i].ContainsUser(user))
                {
                    return m_rooms[i];
                }
            }
            return null;
        }

        private void JoinRoom(Session s, JoinRoomRequest req)
        {
            Room room = null;
            if (req.Id is int)
            {
                room = FindRoom((int)req.Id);
            }
            else if (req.Id is string)
            {
                room = m_rooms.Find(r => r.Name == (string)req.Id);
            }
            if (room == null)
            {
                Dictionary<string, object> err = new Dictionary<string, object>();
                err["errorMessage"] = "Room not found: " + req.Id;
                err["errorCode"] = (short)19;
                s.Client.Enqueue(new SFSEvent(SFSEvent.ROOM_JOIN_ERROR, err), null);
                return;
            }

            Game game;
            if (m_games.TryGetValue(room.Id, out game) && !game.Players.Exists(x => x.Username == s.User.Name))
            {
                Dictionary<string, object> err = new Dictionary<string, object>();
                err["errorMessage"] = "Not a player of game " + room.Id;
                err["errorCode"] = (short)20;
                s.Client.Enqueue(new SFSEvent(SFSEvent.ROOM_JOIN_ERROR, err), null);
                return;
            }

            // As the real client does by default, joining a room leaves the one joined before.
            foreach (Room other in m_rooms.ToArray())
            {
                if (other != room)
                {
                    LeaveRoom(s, other);
                }
            }

            bool already = room.ContainsUser(s.User);
            List<User> others = room.UserListCopy();
            room.AddUser(s.User);

            Dictionary<string, object> args = new Dictionary<string, object>();
            args["room"] = room;
            SmartFox client = s.Client;
            client.Enqueue(new SFSEvent(SFSEvent.ROOM_JOIN, args), () => client.ApplyJoin(room));

            if (!already)
            {
                foreach (User u in others)
                {
                    Session os = SessionOf(u);
                    if (os != null && os != s)
                    {
                        Dictionary<string, object> a = new Dictionary<string, object>();
                        a["user"] = s.User;
                        a["room"] = room;
                        os.Client.Enqueue(new SFSEvent(SFSEvent.USER_ENTER_ROOM, a), null);
                    }
                }
            }
        }

        /// <summary>Takes the user out of the room; USER_EXIT_ROOM goes to everyone who was in it, the leaver too.</summary>
        private void LeaveRoom(Session s, Room room)
        {
            if (!room.ContainsUser(s.User))
            {
                return;
            }
            List<User> members = room.UserListCopy();
            room.RemoveUser(s.User);
            foreach (User u in members)
            {
                Session ms = SessionOf(u);
                if (ms == null)
                {
                    continue;
                }
                Dictionary<string, object> a = new Dictionary<string, object>();
                a["user"] = s.User;
                a["room"] = room;
                SmartFox client = ms.Client;
                Action apply = null;
                if (ms == s)
                {
                    apply = () => client.ApplyLeave(room);
                }
                client.Enqueue(new SFSEvent(SFSEvent.USER_EXIT_ROOM, a), apply);
            }
        }

        private void BroadcastToLoggedIn(Func<Session, BaseEvent> make, Func<SmartFox, Action> apply)
        {
            foreach (Session s in m_sessions.Values)
            {
                if (s.User != null)
                {
                    s.Client.Enqueue(make(s), apply(s.Client));
                }
            }
        }

        private void AddRoom(Room room)
        {
            m_rooms.Add(room);
            BroadcastToLoggedIn(
                s => new SFSEvent(SFSEvent.ROOM_ADD, new Dictionary<string, object> { { "room", room } }),
                c => () => c.ApplyRoomAdd(room));
        }

        private void RemoveRoom(Room room)
        {
            foreach (Session s in new List<Session>(m_sessions.Values))
            {
                if (s.User != null)
                {
                    LeaveRoom(s, room);
                }
            }
            m_rooms.Remove(room);
            m_games.Remove(room.Id);
            m_lobbyRooms.Remove(room.Id);
            BroadcastToLoggedIn(
                s => new SFSEvent(SFSEvent.ROOM_REMOVE, new Dictionary<string, object> { { "room", room } }),
                c => () => c.ApplyRoomRemove(room));
        }

        private void SetRoomVariables(Room room, List<Player> players, string status, int mapid)
        {
            SFSArray pa = new SFSArray();
            foreach (Player p in players)
            {
                SFSObject o = new SFSObject();
                o.PutUtfString("username", p.Username);
                o.PutUtfString("nickname", p.Nickname);
                pa.AddSFSObject(o);
            }
            room.SetVariable(new SFSRoomVariable("mapid", mapid));
            room.SetVariable(new SFSRoomVariable("players", pa));
            room.SetVariable(new SFSRoomVariable("status", status));
        }

        private void BroadcastRoomVariablesUpdate(Room room, params string[] changed)
        {
            BroadcastToLoggedIn(
                s => new SFSEvent(SFSEvent.ROOM_VARIABLES_UPDATE, new Dictionary<string, object>
                {
                    { "room", room },
                    { "changedVars", new ArrayList(changed) }
                }),
                c => null);
        }

        // ------------------------------------------------------------------ extension

        private void Reply(Session s, string cmd, ISFSObject param)
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["cmd"] = cmd;
            args["params"] = param is SFSObject ? ((SFSObject)param).DeepCopy() : param;
            s.Client.Enqueue(new SFSEvent(SFSEvent.EXTENSION_RESPONSE, args), null);
        }

        /// <summary>Sends to every user now in the room.</summary>
        private void ToRoom(Room room, string cmd, ISFSObject param)
        {
            foreach (User u in room.UserListCopy())
            {
                Session s = SessionOf(u);
                if (s != null)
                {
                    Reply(s, cmd, param);
                }
            }
        }

        private void Extension(Session s, ExtensionRequest req)
        {
            ISFSObject p = req.Parameters is SFSObject
                ? ((SFSObject)req.Parameters).DeepCopy()
                : (req.Parameters ?? new SFSObject());
            switch (req.ExtCmd)
            {
                case "req.userprofile": UserProfile(s, p); break;
                case "req.serverinfo": ServerInfo(s); break;
                case "req.matchgame": MatchGame(s, p); break;
                case "req.quitroom": QuitGame(s, p); break;
                case "room.roominfo": RoomInfo(s, req, p); break;
                case "room.turnremain": TurnRemain(s, req, p); break;
                case "room.getmenu": GetMenu(s, req, p); break;
                case "room.l2armycmd": L2ArmyCmd(s, req, p); break;
                case "room.turnend": TurnEnd(s, req); break;
                case "req.create_room": CreateLobbyRoom(s, p); break;
                case "req.join_room": JoinLobbyRoom(s, p); break;
                case "req.quit_room": QuitLobbyRoom(s, p); break;
                default:
                    s.Client.Log(LogLevel.WARN, "Stand-in server has no handler for " + req.ExtCmd);
                    break;
            }
        }

        private void UserProfile(Session s, ISFSObject p)
        {
            Account acc = s.Account;
            string name = p.GetUtfString("username");
            Account named;
            if (!string.IsNullOrEmpty(name) && m_accounts.TryGetValue(name, out named))
            {
                acc = named;
            }
            SFSObject profile = new SFSObject();
            profile.PutUtfString("username", acc.Username);
            profile.PutUtfString("nickname", acc.Nickname);
            profile.PutBool("matchenable", QueueOf(acc) >= 0);
            profile.PutIntArray("gameids", acc.GameIds.ToArray());
            SFSObject rsp = new SFSObject();
            rsp.PutSFSObject("userprofile", profile);
            Reply(s, "rsp.userprofile", rsp);
        }

        private void ServerInfo(Session s)
        {
            int players = 0;
            foreach (Session o in m_sessions.Values)
            {
                if (o.User != null)
                {
                    players++;
                }
            }
            int rooms = m_rooms.FindAll(r => r.IsGame).Count;
            SFSObject rsp = new SFSObject();
            rsp.PutInt("playercount", players);
            rsp.PutInt("roomcount", rooms);
            rsp.PutUtfStringArray("1v1list", m_queues[0].ConvertAll(a => a.Nickname).ToArray());
            rsp.PutUtfStringArray("2v2list", m_queues[1].ConvertAll(a => a.Nickname).ToArray());
            Reply(s, "rsp.serverinfo", rsp);
        }

        private int QueueOf(Account acc)
        {
            for (int i = 0; i < m_queues.Length; i++)
            {
                if (m_queues[i].Contains(acc))
                {
                    return i;
                }
            }
            return -1;
        }

        private static int PlayersFor(int mode)
        {
            return mode == 1 ? 4 : 2;
        }

        /// <summary>
        /// Joins the queue of the given mode, or leaves it when already waiting (the button is a
        /// toggle while waiting). A full queue starts a game and sends "gamestart" to its players.
        /// </summary>
        private void MatchGame(Session s, ISFSObject p)
        {
            Account acc = s.Account;
            int mode = p.GetInt("gamemode");
            int q = QueueOf(acc);
            bool waiting;
            if (q >= 0)
            {
                m_queues[q].Remove(acc);
                waiting = false;
            }
            else if (mode < 0 || mode >= m_queues.Length || acc.GameIds.Count >= MAX_GAMES_PER_USER)
            {
                waiting = false;
            }
            else
            {
                m_queues[mode].Add(acc);
                waiting = true;
            }

            if (p.GetBool("needrsp"))
            {
                SFSObject rsp = new SFSObject();
                rsp.PutBool("matchenable", waiting);
                rsp.PutInt("gamemode", mode);
                Reply(s, "rsp.matchgame", rsp);
            }

            if (waiting && m_queues[mode].Count >= PlayersFor(mode))
            {
                List<Account> matched = m_queues[mode].GetRange(0, PlayersFor(mode));
                m_queues[mode].RemoveRange(0, PlayersFor(mode));
                StartGame(matched);
            }
        }

        private void StartGame(List<Account> accounts)
        {
            int id = m_nextRoomId++;
            Game g = new Game();
            g.Room = new Room(id, "game" + id, "playing", true);
            for (int i = 0; i < accounts.Count; i++)
            {
                Player pl = new Player
                {
                    Username = accounts[i].Username,
                    Nickname = accounts[i].Nickname,
                    Pos = i + 1, // seats from 1, as the detail panel counts them
                    Attacker = i % 2 == 0,
                    Assist = i >= 2
                };
                g.Players.Add(pl);
                // Two armies a player; army ids double as hero ids, as the client requires.
                for (int k = 0; k < 2; k++)
                {
                    int armyId = g.Armies.Count + 1;
                    g.Armies.Add(new Army
                    {
                        Id = armyId,
                        Owner = pl.Username,
                        Name = "武将" + armyId,
                        Wu = (byte)(70 + armyId % 20),
                        Zhi = (byte)(60 + (armyId * 7) % 30),
                        // The sides start 4 cells apart: one move (3 steps) brings an army next to an enemy.
                        X = pl.Attacker ? 8 : 12,
                        Y = 8 + 2 * k + (pl.Assist ? 4 : 0),
                        Dir = pl.Attacker ? DIR_RIGHT : DIR_LEFT
                    });
                }
                accounts[i].GameIds.Add(id);
            }
            g.TurnDeadline = DateTime.UtcNow.AddSeconds(TURN_SECONDS);
            m_games[id] = g;
            SetRoomVariables(g.Room, g.Players, "playing", g.MapId);
            AddRoom(g.Room);

            SFSObject note = new SFSObject();
            note.PutInt("roomid", id);
            foreach (Player pl in g.Players)
            {
                Session ps = SessionOf(pl.Username);
                if (ps != null)
                {
                    Reply(ps, "gamestart", note);
                }
            }
        }

        /// <summary>The game a room command is about: the "roomid" param, else the request's room, else the user's room.</summary>
        private Game GameFor(Session s, ExtensionRequest req, ISFSObject p)
        {
            Game g;
            if (p.ContainsKey("roomid") && m_games.TryGetValue(p.GetInt("roomid"), out g))
            {
                return g;
            }
            if (req.Room != null && m_games.TryGetValue(req.Room.Id, out g))
            {
                return g;
            }
            Room last = LastRoomOf(s.User);
            if (last != null && m_games.TryGetValue(last.Id, out g))
            {
                return g;
            }
            return null;
        }

        private void ReplyErr(Session s, string cmd, int err)
        {
            SFSObject rsp = new SFSObject();
            rsp.PutInt("err", err);
            Reply(s, cmd, rsp);
        }

        private void RoomInfo(Session s, ExtensionRequest req, ISFSObject p)
        {
            Game g = GameFor(s, req, p);
            if (g == null)
            {
                ReplyErr(s, "room.roominfo", 1);
                return;
            }
            CheckTurnTimeout(g);

            SFSObject info = new SFSObject();
            info.PutInt("mapid", g.MapId);
            SFSArray players = new SFSArray();
            foreach (Player pl in g.Players)
            {
                SFSObject o = new SFSObject();
                o.PutInt("pos", pl.Pos);
                o.PutBool("attacker", pl.Attacker);
                o.PutBool("assist", pl.Assist);
                o.PutUtfString("nickname", pl.Nickname);
                o.PutUtfString("username", pl.Username);
                players.AddSFSObject(o);
            }
            info.PutSFSArray("players", players);

            SFSArray heroes = new SFSArray();
            SFSArray armies = new SFSArray();
            foreach (Army a in g.Armies)
            {
                SFSObject h = new SFSObject();
                h.PutInt("id", a.Id);
                h.PutUtfString("name", a.Name);
                h.PutByte("wu", a.Wu);
                h.PutByte("zhi", a.Zhi);
                // Formation values are bit flags; every low bit is allowed, formation 1 by default.
                h.PutInt("zxbits", 0x7FFF);
                h.PutInt("zxdf", 1);
                // Six skills a hero, as the army panel shows them (SKILL values 1..32).
                int[] skills = new int[6];
                for (int k = 0; k < 6; k++)
                {
                    skills[k] = (a.Id + k * 5) % 32 + 1;
                }
                h.PutIntArray("skills", skills);
                heroes.AddSFSObject(h);
                armies.AddSFSObject(ArmyData(a));
            }

            SFSObject gs = new SFSObject();
            gs.PutInt("daysremain", g.DaysRemain);
            gs.PutInt("maxdays", g.MaxDays);
            gs.PutInt("weather", g.Weather);
            gs.PutInt("winddir", g.WindDir);
            gs.PutBoolArray("mapdata", (bool[])g.Fire.Clone());
            gs.PutSFSArray("armydata", armies);

            SFSObject rsp = new SFSObject();
            rsp.PutInt("err", 0);
            rsp.PutInt("roomid", g.Room.Id);
            rsp.PutSFSObject("info", info);
            rsp.PutSFSArray("chero", heroes);
            rsp.PutSFSObject("turn", TurnData(g));
            rsp.PutSFSObject("gamestatus", gs);
            Reply(s, "room.roominfo", rsp);
        }

        private static SFSObject ArmyData(Army a)
        {
            SFSObject d = new SFSObject();
            d.PutInt("id", a.Id);
            d.PutUtfString("owner", a.Owner);
            d.PutInt("zx", a.Zx);
            d.PutByte("tili", a.Tili);
            d.PutByte("qili", a.Qili);
            d.PutByte("x", (byte)a.X);
            d.PutByte("y", (byte)a.Y);
            d.PutByte("dir", (byte)a.Dir);
            d.PutInt("shab", a.Shab);
            d.PutInt("shib", a.Shib);
            d.PutBool("hunluan", a.Hunluan);
            d.PutBool("dead", a.Dead);
            d.PutBool("acted", a.Acted);
            d.PutBool("moved", a.Moved);
            d.PutBool("sugong", a.Sugong);
            return d;
        }

        private static SFSObject TurnData(Game g)
        {
            SFSObject t = new SFSObject();
            t.PutUtfString("curplayer", g.CurPlayer);
            t.PutInt("phase", g.Phase);
            return t;
        }

        private static int SecondsLeft(Game g)
        {
            if (g.Phase != PHASE_TURN)
            {
                return 0;
            }
            return Math.Max(0, (int)Math.Ceiling((g.TurnDeadline - DateTime.UtcNow).TotalSeconds));
        }

        private void TurnRemain(Session s, ExtensionRequest req, ISFSObject p)
        {
            Game g = GameFor(s, req, p);
            if (g == null)
            {
                ReplyErr(s, "room.turnremain", 1);
                return;
            }
            CheckTurnTimeout(g);
            SFSObject rsp = new SFSObject();
            rsp.PutInt("err", 0);
            rsp.PutInt("turnremain", SecondsLeft(g));
            Reply(s, "room.turnremain", rsp);
        }

        private static int Code(int x, int y)
        {
            return (x << 16) | (y & 0xFFFF);
        }

        /// <summary>
        /// Offers move, formation and facing to the player whose turn it is, for an army of theirs
        /// that has not acted, with a move range of every free cell within 3 steps, and attack with
        /// the ids of the living enemy armies next to it. Asked from any other cell than the army's
        /// own (after the client drew a move) it offers only attack, with the enemies next to that
        /// cell; with none there the menu is empty, so the client goes on to pick a facing.
        /// </summary>
        private void GetMenu(Session s, ExtensionRequest req, ISFSObject p)
        {
            Game g = GameFor(s, req, p);
            SFSObject rsp = new SFSObject();
            rsp.PutInt("err", 0);
            if (g == null)
            {
                Reply(s, "room.getmenu", rsp);
                return;
            }
            CheckTurnTimeout(g);
            Army a = g.FindArmy(p.GetInt("id"));
            rsp.PutInt("id", p.GetInt("id"));
            List<int> menu = new List<int>();
            bool mine = a != null && g.Phase == PHASE_TURN && g.CurPlayer == s.User.Name && a.Owner == s.User.Name
                && !a.Dead && !a.Acted;
            if (mine && p.GetInt("xy") == Code(a.X, a.Y))
            {
                menu.Add(CMD_YIDONG);
                menu.Add(CMD_ZHENXING);
                menu.Add(CMD_FANGXIANG);
                List<int> range = new List<int>();
                for (int x = 0; x < MAP_SIZE; x++)
                {
                    for (int y = 0; y < MAP_SIZE; y++)
                    {
                        int d = Math.Abs(x - a.X) + Math.Abs(y - a.Y);
                        if (d > 0 && d <= 3 && !g.Armies.Exists(o => !o.Dead && o.X == x && o.Y == y))
                        {
                            range.Add(Code(x, y));
                        }
                    }
                }
                rsp.PutIntArray("moverange", range.ToArray());
            }
            List<Army> enemies = mine ? EnemiesNextTo(g, a, p.GetInt("xy")) : new List<Army>();
            if (enemies.Count > 0)
            {
                menu.Add(CMD_TONGCHANG);
                rsp.PutIntArray("attack", enemies.ConvertAll(e => e.Id).ToArray());
            }
            rsp.PutIntArray("armymenu", menu.ToArray());
            Reply(s, "room.getmenu", rsp);
        }

        private bool IsAttacker(Game g, Army a)
        {
            return g.Players.Find(x => x.Username == a.Owner).Attacker;
        }

        /// <summary>The living armies of the other side on the four cells next to the cell (a code).</summary>
        private List<Army> EnemiesNextTo(Game g, Army a, int cell)
        {
            int x = (cell >> 16) & 0xFFFF, y = cell & 0xFFFF;
            return g.Armies.FindAll(o => !o.Dead && IsAttacker(g, o) != IsAttacker(g, a)
                && Math.Abs(o.X - x) + Math.Abs(o.Y - y) == 1);
        }

        /// <summary>
        /// Checks that it is the sender's turn and army, then puts the army at the cell the client
        /// reports ("xy", or "destxy" for a move), applies the facing (move, facing) or formation
        /// (formation, set formation) or attacks the enemy next to it at "destxy" (attack: it loses
        /// half the attacker's soldiers, at least 1, at most all it has, and is dead at 0), marks it
        /// acted, answers err 0 and sends the resulting notify.atomaction to the room; when a side
        /// has no living army left the game is over. Errors: 1 no game, 2 no such army, 3 not the
        /// sender's turn or army, 4 no enemy next to it there.
        /// </summary>
        private void L2ArmyCmd(Session s, ExtensionRequest req, ISFSObject p)
        {
            Game g = GameFor(s, req, p);
            if (g == null)
            {
                ReplyErr(s, "room.l2armycmd", 1);
                return;
            }
            CheckTurnTimeout(g);
            Army a = g.FindArmy(p.GetInt("id"));
            if (a == null)
            {
                ReplyErr(s, "room.l2armycmd", 2);
                return;
            }
            if (g.Phase != PHASE_TURN || g.CurPlayer != s.User.Name || a.Owner != s.User.Name || a.Dead)
            {
                ReplyErr(s, "room.l2armycmd", 3);
                return;
            }

            int cmd = p.GetInt("l2cmd");
            SFSArray atoms = new SFSArray();
            int cell = cmd == CMD_YIDONG && p.ContainsKey("destxy") ? p.GetInt("destxy") : p.GetInt("xy");
            int cx = (cell >> 16) & 0xFFFF;
            int cy = cell & 0xFFFF;
            if (p.ContainsKey("xy") && cx < MAP_SIZE && cy < MAP_SIZE && (cx != a.X || cy != a.Y))
            {
                a.X = cx;
                a.Y = cy;
                a.Moved = true;
                SFSObject m = new SFSObject();
                m.PutInt("cmd", ATOM_MOVE);
                m.PutInt("armyid", a.Id);
                m.PutInt("xy", Code(a.X, a.Y));
                atoms.AddSFSObject(m);
            }
            if ((cmd == CMD_YIDONG || cmd == CMD_FANGXIANG) && p.ContainsKey("dir"))
            {
                a.Dir = p.GetInt("dir");
                SFSObject d = new SFSObject();
                d.PutInt("cmd", ATOM_DIR);
                d.PutInt("armyid", a.Id);
                d.PutInt("dir", a.Dir);
                atoms.AddSFSObject(d);
            }
            if (cmd == CMD_TONGCHANG)
            {
                Army t = EnemiesNextTo(g, a, Code(a.X, a.Y)).Find(e => Code(e.X, e.Y) == p.GetInt("destxy"));
                if (t == null)
                {
                    ReplyErr(s, "room.l2armycmd", 4);
                    return;
                }
                int loss = Math.Min(t.Shib, Math.Max(1, a.Shib / 2));
                t.Shib -= loss;
                t.Dead = t.Shib == 0;
                SFSObject hit = new SFSObject();
                hit.PutInt("cmd", ATOM_ATTACK);
                hit.PutInt("armyid", a.Id);
                hit.PutInt("xy", Code(t.X, t.Y));
                hit.PutBool("critical", false);
                atoms.AddSFSObject(hit);
                SFSObject hp = new SFSObject();
                hp.PutInt("cmd", ATOM_HP_CHANGE);
                hp.PutInt("armyid", t.Id);
                hp.PutInt("amount", -loss);
                hp.PutBool("dead", t.Dead);
                atoms.AddSFSObject(hp);
            }
            if ((cmd == CMD_ZHENXING || cmd == CMD_BUZHEN) && p.ContainsKey("format"))
            {
                a.Zx = p.GetInt("format");
                SFSObject f = new SFSObject();
                f.PutInt("cmd", ATOM_FORMAT);
                f.PutInt("armyid", a.Id);
                f.PutInt("format", a.Zx);
                atoms.AddSFSObject(f);
            }
            a.Acted = true;
            SFSObject acted = new SFSObject();
            acted.PutInt("cmd", ATOM_ACTED);
            acted.PutInt("armyid", a.Id);
            acted.PutBool("acted", true);
            atoms.AddSFSObject(acted);

            SFSObject rsp = new SFSObject();
            rsp.PutInt("err", 0);
            rsp.PutInt("id", a.Id);
            rsp.PutInt("l2cmd", cmd);
            Reply(s, "room.l2armycmd", rsp);

            SFSObject note = new SFSObject();
            note.PutSFSArray("aaa", atoms);
            ToRoom(g.Room, "notify.atomaction", note);
            if (!g.Armies.Exists(o => !o.Dead && IsAttacker(g, o)) || !g.Armies.Exists(o => !o.Dead && !IsAttacker(g, o)))
            {
                GameOver(g);
            }
        }

        private void TurnEnd(Session s, ExtensionRequest req)
        {
            Game g = GameFor(s, req, new SFSObject());
            if (g == null)
            {
                ReplyErr(s, "room.turnend", 1);
                return;
            }
            CheckTurnTimeout(g);
            if (g.Phase != PHASE_TURN || g.CurPlayer != s.User.Name)
            {
                ReplyErr(s, "room.turnend", 3);
                return;
            }
            ReplyErr(s, "room.turnend", 0);
            AdvanceTurn(g);
        }

        private void CheckTurnTimeout(Game g)
        {
            if (g.Phase == PHASE_TURN && DateTime.UtcNow >= g.TurnDeadline)
            {
                AdvanceTurn(g);
            }
        }

        /// <summary>
        /// Passes the turn to the next player by position. After the last one a day passes
        /// ("newday"); when no days remain the game is over ("gameover"), otherwise "turnchange".
        /// </summary>
        private void AdvanceTurn(Game g)
        {
            g.CurIndex++;
            if (g.CurIndex >= g.Players.Count)
            {
                g.CurIndex = 0;
                g.DaysRemain--;
                SFSObject day = new SFSObject();
                day.PutInt("daysremain", Math.Max(0, g.DaysRemain));
                day.PutInt("weather", g.Weather);
                day.PutInt("winddir", g.WindDir);
                ToRoom(g.Room, "newday", day);
            }
            if (g.DaysRemain <= 0)
            {
                GameOver(g);
                return;
            }
            // The armies may act again; the clients learn it from ACTED atoms, as they show them grey.
            SFSArray atoms = new SFSArray();
            foreach (Army a in g.Armies)
            {
                if (a.Acted)
                {
                    SFSObject acted = new SFSObject();
                    acted.PutInt("cmd", ATOM_ACTED);
                    acted.PutInt("armyid", a.Id);
                    acted.PutBool("acted", false);
                    atoms.AddSFSObject(acted);
                }
                a.Acted = false;
                a.Moved = false;
            }
            if (atoms.Size() > 0)
            {
                SFSObject note = new SFSObject();
                note.PutSFSArray("aaa", atoms);
                ToRoom(g.Room, "notify.atomaction", note);
            }
            g.TurnDeadline = DateTime.UtcNow.AddSeconds(TURN_SECONDS);
            SFSObject change = new SFSObject();
            change.PutInt("turnremain", TURN_SECONDS);
            change.PutSFSObject("turn", TurnData(g));
            ToRoom(g.Room, "turnchange", change);
        }

        private void GameOver(Game g)
        {
            g.Phase = PHASE_GAMEOVER;
            SetRoomVariables(g.Room, g.Players, "end", g.MapId);
            SFSObject over = new SFSObject();
            over.PutInt("roomid", g.Room.Id);
            ToRoom(g.Room, "gameover", over);
        }

        /// <summary>
        /// Leaves the game room. After game over the game is also dropped from the player's game
        /// list, and the room is removed once every player has quit.
        /// </summary>
        private void QuitGame(Session s, ISFSObject p)
        {
            int roomid = p.GetInt("roomid");
            Game g;
            m_games.TryGetValue(roomid, out g);
            SFSObject rsp = new SFSObject();
            rsp.PutInt("err", g == null ? 1 : 0);
            rsp.PutInt("roomid", roomid);
            Reply(s, "rsp.quitroom", rsp);
            if (g == null)
            {
                return;
            }
            LeaveRoom(s, g.Room);
            if (g.Phase == PHASE_GAMEOVER)
            {
                s.Account.GameIds.Remove(roomid);
                Player me = g.Players.Find(x => x.Username == s.User.Name);
                if (me != null)
                {
                    me.Quit = true;
                }
                if (g.Players.TrueForAll(x => x.Quit))
                {
                    RemoveRoom(g.Room);
                }
            }
        }

        // ------------------------------------------------------------------ older room-list screen

        /// <summary>
        /// A waiting room holding the sender; its variables (players, status, map) are set once it is
        /// in every client's list, so they all hear ROOM_VARIABLES_UPDATE for it.
        /// </summary>
        private void CreateLobbyRoom(Session s, ISFSObject p)
        {
            int id = m_nextRoomId++;
            LobbyRoom lr = new LobbyRoom { Room = new Room(id, "room" + id, "waiting", true) };
            lr.Players.Add(new Player { Username = s.User.Name, Nickname = s.Account.Nickname });
            m_lobbyRooms[id] = lr;
            AddRoom(lr.Room);
            UpdateLobbyRoom(lr);
            if (p.GetBool("needrsp"))
            {
                SFSObject rsp = new SFSObject();
                rsp.PutInt("err", 0);
                rsp.PutInt("roomid", id);
                Reply(s, "req.create_room", rsp);
            }
        }

        private void UpdateLobbyRoom(LobbyRoom lr)
        {
            SetRoomVariables(lr.Room, lr.Players, "waiting", 1);
            BroadcastRoomVariablesUpdate(lr.Room, "players", "status", "mapid");
        }

        /// <summary>Errors: 1 no such room, 2 room full, 3 already in it.</summary>
        private void JoinLobbyRoom(Session s, ISFSObject p)
        {
            int id = p.GetInt("roomid");
            LobbyRoom lr;
            int err = 0;
            if (!m_lobbyRooms.TryGetValue(id, out lr))
            {
                err = 1;
            }
            else if (lr.Players.Count >= LOBBY_ROOM_SLOTS)
            {
                err = 2;
            }
            else if (lr.Players.Exists(x => x.Username == s.User.Name))
            {
                err = 3;
            }
            else
            {
                lr.Players.Add(new Player { Username = s.User.Name, Nickname = s.Account.Nickname });
                UpdateLobbyRoom(lr);
            }
            if (p.GetBool("needrsp"))
            {
                SFSObject rsp = new SFSObject();
                rsp.PutInt("err", err);
                rsp.PutInt("roomid", id);
                Reply(s, "req.join_room", rsp);
            }
        }

        /// <summary>Errors: 1 not in that room. The room goes away with its last player.</summary>
        private void QuitLobbyRoom(Session s, ISFSObject p)
        {
            int id = p.GetInt("roomid");
            LobbyRoom lr;
            int err = 0;
            if (!m_lobbyRooms.TryGetValue(id, out lr) || lr.Players.RemoveAll(x => x.Username == s.User.Name) == 0)
            {
                err = 1;
            }
            else
            {
                UpdateLobbyRoom(lr);
                if (lr.Players.Count == 0)
                {
                    RemoveRoom(lr.Room);
                }
            }
            if (p.GetBool("needrsp"))
            {
                SFSObject rsp = new SFSObject();
                rsp.PutInt("err", err);
                rsp.PutInt("roomid", id);
                Reply(s, "req.quit_room", rsp);
            }
        }
    }
}
