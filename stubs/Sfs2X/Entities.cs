// Stand-in for the SmartFoxServer 2X client API (Sfs2X.Entities, Sfs2X.Entities.Variables): users,
// rooms and their variables, written from what the game's scripts call. Not the real client library.
using System;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities.Variables
{
    /// <summary>
    /// Only a name and int and SFSArray getters are declared in this stub; the real client
    /// library's UserVariable also has getters for other value types such as bool, double and
    /// string.
    /// </summary>
    public interface UserVariable
    {
        string Name { get; }
        int GetIntValue();
        ISFSArray GetSFSArrayValue();
    }

    public interface RoomVariable : UserVariable
    {
    }

    public class SFSUserVariable : UserVariable
    {
        private readonly string m_name;
        private readonly object m_value;

        public SFSUserVariable(string name, object val)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            m_name = name;
            m_value = val;
        }

        public string Name
        {
            get { return m_name; }
        }

        internal object Value
        {
            get { return m_value; }
        }

        /// <summary>Throws InvalidCastException when the value is not an int.</summary>
        public int GetIntValue()
        {
            return (int)m_value;
        }

        /// <summary>Throws InvalidCastException when the value is neither null nor an SFSArray.</summary>
        public ISFSArray GetSFSArrayValue()
        {
            return (ISFSArray)m_value;
        }

        public override string ToString()
        {
            return string.Format("[Var: {0}, Value: {1}]", m_name, m_value);
        }
    }

    public class SFSRoomVariable : SFSUserVariable, RoomVariable
    {
        public SFSRoomVariable(string name, object val) : base(name, val)
        {
        }
    }
}

namespace Sfs2X.Entities
{
    public class User
    {
        private readonly int m_id;
        private readonly string m_name;
        private readonly Dictionary<string, UserVariable> m_variables = new Dictionary<string, UserVariable>();

        internal User(int id, string name)
        {
            m_id = id;
            m_name = name;
        }

        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Id is internal in this stub, unlike the real client library, whose User exposes its Id
        /// publicly.
        /// </summary>
        internal int Id
        {
            get { return m_id; }
        }

        /// <summary>Sets the variable on this local object only; nothing is sent to the server.</summary>
        public void SetVariable(UserVariable userVariable)
        {
            if (userVariable == null)
            {
                return;
            }
            lock (m_variables)
            {
                m_variables[userVariable.Name] = userVariable;
            }
        }

        public override string ToString()
        {
            return string.Format("[User: {0}, Id: {1}]", m_name, m_id);
        }
    }

    /// <summary>
    /// A room as the stand-in server keeps it, or a client's copy of it: the copy's name, group, user
    /// list and variables are updated from each event that carries the room.
    /// </summary>
    public class Room
    {
        private readonly int m_id;
        private readonly string m_name;
        private readonly bool m_isGame;
        private string m_groupId;
        private readonly Dictionary<string, RoomVariable> m_variables = new Dictionary<string, RoomVariable>();
        private readonly List<User> m_users = new List<User>();

        internal Room(int id, string name, string groupId, bool isGame)
        {
            m_id = id;
            m_name = name;
            m_groupId = groupId;
            m_isGame = isGame;
        }

        /// <summary>
        /// Room here has no GetVariables or UserList members of its own; only internal copies are
        /// available, while the real library's Room exposes these lists publicly.
        /// </summary>
        public int Id
        {
            get { return m_id; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public bool IsGame
        {
            get { return m_isGame; }
        }

        public string GroupId
        {
            get { lock (m_users) { return m_groupId; } }
        }

        internal void SetGroupId(string groupId)
        {
            lock (m_users)
            {
                m_groupId = groupId;
            }
        }

        public bool ContainsVariable(string name)
        {
            lock (m_variables)
            {
                return name != null && m_variables.ContainsKey(name);
            }
        }

        /// <summary>Null when there is no variable of that name.</summary>
        public RoomVariable GetVariable(string name)
        {
            lock (m_variables)
            {
                RoomVariable v;
                if (name != null && m_variables.TryGetValue(name, out v))
                {
                    return v;
                }
                return null;
            }
        }

        internal List<RoomVariable> VariableListCopy()
        {
            lock (m_variables)
            {
                return new List<RoomVariable>(m_variables.Values);
            }
        }

        internal void SetVariable(RoomVariable v)
        {
            lock (m_variables)
            {
                m_variables[v.Name] = v;
            }
        }

        /// <summary>Null when no user of that name is in the room.</summary>
        public User GetUserByName(string name)
        {
            lock (m_users)
            {
                return m_users.Find(u => u.Name == name);
            }
        }

        internal bool ContainsUser(User user)
        {
            lock (m_users)
            {
                return m_users.Contains(user);
            }
        }

        internal List<User> UserListCopy()
        {
            lock (m_users)
            {
                return new List<User>(m_users);
            }
        }

        internal void AddUser(User user)
        {
            lock (m_users)
            {
                if (!m_users.Contains(user))
                {
                    m_users.Add(user);
                }
            }
        }

        internal void RemoveUser(User user)
        {
            lock (m_users)
            {
                m_users.Remove(user);
            }
        }

        public override string ToString()
        {
            return string.Format("[Room: {0}, Id: {1}, GroupId: {2}]", m_name, m_id, GroupId);
        }
    }
}
