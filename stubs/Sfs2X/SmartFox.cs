// Stand-in for the SmartFoxServer 2X client API (Sfs2X.SmartFox): the client object, written from
// what the game's scripts call. Not the real client library. It talks to the stand-in server
// (StandInServer.cs) over a loopback TCP connection to cfg.Host:cfg.Port (Wire.cs); each Connect and
// Send waits until the server has handled it. Events are queued and handed to the listeners only
// inside ProcessEvents, on the thread that calls it, as the game does each frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Util;

namespace Sfs2X
{
    public class SmartFox
    {
        private sealed class Pending
        {
            public BaseEvent Evt;
            public Action Apply;
            public LogLevel Level;
            public bool IsLog;
        }

        private readonly object m_queueLock = new object();
        private readonly Queue<Pending> m_queue = new Queue<Pending>();
        private readonly Dictionary<string, List<EventListenerDelegate>> m_listeners =
            new Dictionary<string, List<EventListenerDelegate>>();
        private readonly List<KeyValuePair<LogLevel, EventListenerDelegate>> m_logListeners =
            new List<KeyValuePair<LogLevel, EventListenerDelegate>>();
        private readonly List<Room> m_roomList = new List<Room>();

        private User m_mySelf;
        private Room m_lastJoinedRoom;

        // The connection: the socket of a client, or, for the server's copy of a client, where its
        // frames go.
        private readonly Action<byte[]> m_remote;
        private readonly SemaphoreSlim m_acks = new SemaphoreSlim(0);
        private readonly Wire.Mirror m_mirror = new Wire.Mirror();
        private TcpClient m_socket;
        private volatile bool m_lost;

        public SmartFox()
        {
        }

        /// <summary>The stand-in server's copy of a connected client: what is queued for it is sent.</summary>
        internal SmartFox(Action<byte[]> remote)
        {
            m_remote = remote;
        }

        /// <summary>When true, DEBUG-level messages reach log listeners; INFO and above always do.</summary>
        public bool Debug { get; set; }

        /// <summary>True from a successful Connect until the connection is lost.</summary>
        public bool IsConnected
        {
            get { return m_socket != null && !m_lost; }
        }

        /// <summary>The settings given to the last Connect; null before it.</summary>
        public ConfigData Config { get; private set; }

        /// <summary>The logged-in user, set when the LOGIN event is processed; null before.</summary>
        public User MySelf
        {
            get { return m_mySelf; }
        }

        /// <summary>Set when ROOM_JOIN is processed; null again once this client leaves that room.</summary>
        public Room LastJoinedRoom
        {
            get { return m_lastJoinedRoom; }
        }

        /// <summary>The rooms this client knows of, kept up to date as ROOM_ADD/ROOM_REMOVE are processed.</summary>
        public List<Room> RoomList
        {
            get { return m_roomList; }
        }

        public void AddEventListener(string eventType, EventListenerDelegate listener)
        {
            if (eventType == null || listener == null)
            {
                return;
            }
            lock (m_listeners)
            {
                List<EventListenerDelegate> list;
                if (!m_listeners.TryGetValue(eventType, out list))
                {
                    list = new List<EventListenerDelegate>();
                    m_listeners[eventType] = list;
                }
                list.Add(listener);
            }
        }

        /// <summary>Removes one registration of the listener (equal delegate) for that event type.</summary>
        public void RemoveEventListener(string eventType, EventListenerDelegate listener)
        {
            if (eventType == null || listener == null)
            {
                return;
            }
            lock (m_listeners)
            {
                List<EventListenerDelegate> list;
                if (m_listeners.TryGetValue(eventType, out list))
                {
                    list.Remove(listener);
                }
            }
        }

        /// <summary>The listener gets a LoggerEvent for each message at the given level or above.</summary>
        public void AddLogListener(LogLevel logLevel, EventListenerDelegate eventListener)
        {
            if (eventListener == null)
            {
                return;
            }
            lock (m_logListeners)
            {
                m_logListeners.Add(new KeyValuePair<LogLevel, EventListenerDelegate>(logLevel, eventListener));
            }
        }

        /// <summary>
        /// Connects to the stand-in server at cfg.Host:cfg.Port; the server answers CONNECTION with
        /// "success" true. A blank host or no server there queues CONNECTION with "success" false.
        /// </summary>
        public void Connect(ConfigData cfg)
        {
            if (cfg == null)
            {
                throw new ArgumentNullException(nameof(cfg));
            }
            Config = cfg;
            Log(LogLevel.DEBUG, "Connecting to " + cfg.Host + ":" + cfg.Port + " zone " + cfg.Zone);
            string error = "No host set";
            if (!string.IsNullOrWhiteSpace(cfg.Host))
            {
                try
                {
                    TcpClient socket = new TcpClient();
                    if (!socket.ConnectAsync(cfg.Host, cfg.Port).Wait(5000))
                    {
                        throw new IOException("connection timed out");
                    }
                    socket.NoDelay = true;
                    m_socket = socket;
                    m_lost = false;
                    Thread reader = new Thread(() => ReadLoop(socket.GetStream())) { IsBackground = true, Name = "sfs-reader" };
                    reader.Start();
                    WaitAck();
                    return;
                }
                catch (Exception e)
                {
                    error = (e.InnerException ?? e).Message;
                    m_socket = null;
                }
            }
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["success"] = false;
            args["errorMessage"] = error;
            Enqueue(new SFSEvent(SFSEvent.CONNECTION, args), null);
        }

        /// <summary>Ends the session; CONNECTION_LOST with reason "manual" follows in ProcessEvents.</summary>
        public void Disconnect()
        {
            Log(LogLevel.DEBUG, "Disconnect");
            Write(Wire.Frame(Wire.DISCONNECT, null));
        }

        public void Send(IRequest request)
        {
            if (request == null)
            {
                return;
            }
            Log(LogLevel.DEBUG, "Send " + request);
            if (m_socket == null || m_lost)
            {
                Log(LogLevel.WARN, "Not connected; request dropped: " + request);
                return;
            }
            Write(Wire.Request(request));
        }

        /// <summary>Sends a frame and waits until the server has handled it.</summary>
        private void Write(byte[] frame)
        {
            if (m_socket == null || m_lost)
            {
                return;
            }
            try
            {
                m_socket.GetStream().Write(frame, 0, frame.Length);
            }
            catch (Exception)
            {
                return;
            }
            WaitAck();
        }

        private void WaitAck()
        {
            while (!m_lost && !m_acks.Wait(100))
            {
            }
        }

        /// <summary>Queues each event the server sends, with the change it makes to this client's view.</summary>
        private void ReadLoop(Stream stream)
        {
            bool lostSent = false;
            try
            {
                byte[] frame;
                while ((frame = Wire.ReadFrame(stream)) != null)
                {
                    if (frame[0] == Wire.ACK)
                    {
                        m_acks.Release();
                    }
                    else if (frame[0] == Wire.LOG)
                    {
                        LogLevel level;
                        string message;
                        Wire.Log(frame, out level, out message);
                        Log(level, message);
                    }
                    else if (frame[0] == Wire.EVENT)
                    {
                        List<Room> rooms;
                        SFSEvent evt = m_mirror.Event(frame, out rooms);
                        Enqueue(evt, ApplyOf(evt, rooms));
                        if (evt.Type == SFSEvent.CONNECTION_LOST)
                        {
                            lostSent = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            stream.Close();
            m_lost = true;
            m_acks.Release();
            if (!lostSent)
            {
                Dictionary<string, object> args = new Dictionary<string, object>();
                args["reason"] = ClientDisconnectionReason.UNKNOWN;
                Enqueue(new SFSEvent(SFSEvent.CONNECTION_LOST, args), ApplyConnectionLost);
            }
        }

        private Action ApplyOf(SFSEvent evt, List<Room> rooms)
        {
            object user, room;
            evt.Params.TryGetValue("user", out user);
            evt.Params.TryGetValue("room", out room);
            switch (evt.Type)
            {
                case SFSEvent.LOGIN: return user == null ? (Action)null : () => ApplyLogin((User)user, rooms);
                case SFSEvent.ROOM_JOIN: return () => ApplyJoin((Room)room);
                case SFSEvent.ROOM_ADD: return () => ApplyRoomAdd((Room)room);
                case SFSEvent.ROOM_REMOVE: return () => ApplyRoomRemove((Room)room);
                case SFSEvent.USER_EXIT_ROOM: return () => { if (user == m_mySelf) ApplyLeave((Room)room); };
                case SFSEvent.CONNECTION_LOST: return ApplyConnectionLost;
            }
            return null;
        }

        /// <summary>
        /// Hands the events queued before this call to their listeners, in order, on this thread.
        /// An exception from a listener propagates; events not yet handed out stay queued.
        /// </summary>
        public void ProcessEvents()
        {
            int count;
            lock (m_queueLock)
            {
                count = m_queue.Count;
            }
            for (int i = 0; i < count; i++)
            {
                Pending p;
                lock (m_queueLock)
                {
                    if (m_queue.Count == 0)
                    {
                        return;
                    }
                    p = m_queue.Dequeue();
                }
                if (p.IsLog)
                {
                    List<KeyValuePair<LogLevel, EventListenerDelegate>> logs;
                    lock (m_logListeners)
                    {
                        logs = new List<KeyValuePair<LogLevel, EventListenerDelegate>>(m_logListeners);
                    }
                    foreach (var kv in logs)
                    {
                        if (p.Level >= kv.Key)
                        {
                            kv.Value(p.Evt);
                        }
                    }
                    continue;
                }
                if (p.Apply != null)
                {
                    p.Apply();
                }
                List<EventListenerDelegate> targets = null;
                lock (m_listeners)
                {
                    List<EventListenerDelegate> list;
                    if (m_listeners.TryGetValue(p.Evt.Type, out list))
                    {
                        targets = new List<EventListenerDelegate>(list);
                    }
                }
                if (targets != null)
                {
                    foreach (var listener in targets)
                    {
                        listener(p.Evt);
                    }
                }
            }
        }

        // ---- used by the stand-in server ----

        /// <summary>Queues an event; apply (may be null) updates this client's view before listeners run.</summary>
        internal void Enqueue(BaseEvent evt, Action apply)
        {
            if (m_remote != null)
            {
                object user;
                evt.Params.TryGetValue("user", out user);
                m_remote(Wire.Event(evt, evt.Type == SFSEvent.LOGIN && user != null ? StandInServer.Instance.RoomListCopy() : null));
                return;
            }
            lock (m_queueLock)
            {
                m_queue.Enqueue(new Pending { Evt = evt, Apply = apply });
            }
        }

        internal void Log(LogLevel level, string message)
        {
            if (m_remote != null)
            {
                m_remote(Wire.Log(level, message));
                return;
            }
            if (level == LogLevel.DEBUG && !Debug)
            {
                return;
            }
            lock (m_logListeners)
            {
                if (m_logListeners.Count == 0)
                {
                    return;
                }
            }
            lock (m_queueLock)
            {
                m_queue.Enqueue(new Pending { Evt = new LoggerEvent(level, message), Level = level, IsLog = true });
            }
        }

        internal void ApplyLogin(User user, List<Room> rooms)
        {
            m_mySelf = user;
            m_lastJoinedRoom = null;
            m_roomList.Clear();
            m_roomList.AddRange(rooms);
        }

        internal void ApplyRoomAdd(Room room)
        {
            if (!m_roomList.Contains(room))
            {
                m_roomList.Add(room);
            }
        }

        internal void ApplyRoomRemove(Room room)
        {
            m_roomList.Remove(room);
            if (m_lastJoinedRoom == room)
            {
                m_lastJoinedRoom = null;
            }
        }

        internal void ApplyJoin(Room room)
        {
            m_lastJoinedRoom = room;
            if (!m_roomList.Contains(room))
            {
                m_roomList.Add(room);
            }
        }

        internal void ApplyLeave(Room room)
        {
            if (m_lastJoinedRoom == room)
            {
                m_lastJoinedRoom = null;
            }
        }

        internal void ApplyConnectionLost()
        {
            m_mySelf = null;
            m_lastJoinedRoom = null;
            m_roomList.Clear();
        }
    }
}
