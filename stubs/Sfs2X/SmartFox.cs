// Stand-in for the SmartFoxServer 2X client API (Sfs2X.SmartFox): the client object, written from
// what the game's scripts call. Not the real client library. It talks to the in-process stand-in
// server (StandInServer.cs) instead of a socket; replies are queued and handed to the listeners
// only inside ProcessEvents, on the thread that calls it, as the game does each frame.
using System;
using System.Collections.Generic;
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

        public SmartFox()
        {
        }

        /// <summary>When true, DEBUG-level messages reach log listeners; INFO and above always do.</summary>
        public bool Debug { get; set; }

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
        /// Queues CONNECTION with "success" true when cfg.Host is set (not blank), false otherwise.
        /// </summary>
        public void Connect(ConfigData cfg)
        {
            if (cfg == null)
            {
                throw new ArgumentNullException(nameof(cfg));
            }
            Config = cfg;
            Log(LogLevel.DEBUG, "Connecting to " + cfg.Host + ":" + cfg.Port + " zone " + cfg.Zone);
            if (string.IsNullOrWhiteSpace(cfg.Host))
            {
                Dictionary<string, object> args = new Dictionary<string, object>();
                args["success"] = false;
                args["errorMessage"] = "No host set";
                Enqueue(new SFSEvent(SFSEvent.CONNECTION, args), null);
                return;
            }
            StandInServer.Instance.Connect(this);
        }

        /// <summary>Ends the session; CONNECTION_LOST with reason "manual" follows in ProcessEvents.</summary>
        public void Disconnect()
        {
            Log(LogLevel.DEBUG, "Disconnect");
            StandInServer.Instance.Disconnect(this, ClientDisconnectionReason.MANUAL);
        }

        public void Send(IRequest request)
        {
            if (request == null)
            {
                return;
            }
            Log(LogLevel.DEBUG, "Send " + request);
            StandInServer.Instance.Handle(this, request);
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
            lock (m_queueLock)
            {
                m_queue.Enqueue(new Pending { Evt = evt, Apply = apply });
            }
        }

        internal void Log(LogLevel level, string message)
        {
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
