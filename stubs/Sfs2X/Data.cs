// Stand-in for the SmartFoxServer 2X client API (Sfs2X.Entities.Data): typed data containers,
// written from what the game's scripts call. Not the real client library.
using System;
using System.Collections.Generic;
using System.Text;

namespace Sfs2X.Entities.Data
{
    /// <summary>The value kinds the containers hold. A Get of another kind than was put throws.</summary>
    internal enum SFSDataType
    {
        /// <summary>
        /// This stub enum has ten kinds and is internal. The real SFSDataType is public and also
        /// has short, long, float and double, among others, so the members here do not carry the
        /// real enum's numeric values; for example, INT is 3 here and 4 in the library.
        /// </summary>
        NULL,
        BOOL,
        BYTE,
        INT,
        UTF_STRING,
        BOOL_ARRAY,
        INT_ARRAY,
        UTF_STRING_ARRAY,
        SFS_ARRAY,
        SFS_OBJECT
    }

    internal sealed class SFSDataWrapper
    {
        public readonly SFSDataType Type;
        public readonly object Data;

        public SFSDataWrapper(SFSDataType type, object data)
        {
            Type = type;
            Data = data;
        }

        /// <summary>A copy with no shared arrays or containers, as a value that crossed the wire.</summary>
        public SFSDataWrapper DeepCopy()
        {
            switch (Type)
            {
                case SFSDataType.BOOL_ARRAY: return new SFSDataWrapper(Type, ((bool[])Data).Clone());
                case SFSDataType.INT_ARRAY: return new SFSDataWrapper(Type, ((int[])Data).Clone());
                case SFSDataType.UTF_STRING_ARRAY: return new SFSDataWrapper(Type, ((string[])Data).Clone());
                case SFSDataType.SFS_ARRAY: return new SFSDataWrapper(Type, ((SFSArray)Data).DeepCopy());
                case SFSDataType.SFS_OBJECT: return new SFSDataWrapper(Type, ((SFSObject)Data).DeepCopy());
                default: return this;
            }
        }

        public static string TypeName(SFSDataType t)
        {
            return t.ToString().ToLowerInvariant();
        }

        public static void Dump(StringBuilder sb, SFSDataWrapper w, int indent)
        {
            switch (w.Type)
            {
                case SFSDataType.NULL: sb.Append("null"); break;
                case SFSDataType.BOOL: sb.Append((bool)w.Data ? "true" : "false"); break;
                case SFSDataType.UTF_STRING: sb.Append((string)w.Data); break;
                case SFSDataType.BOOL_ARRAY: sb.Append('[').Append(string.Join(", ", Array.ConvertAll((bool[])w.Data, b => b ? "true" : "false"))).Append(']'); break;
                case SFSDataType.INT_ARRAY: sb.Append('[').Append(string.Join(", ", (int[])w.Data)).Append(']'); break;
                case SFSDataType.UTF_STRING_ARRAY: sb.Append('[').Append(string.Join(", ", (string[])w.Data)).Append(']'); break;
                case SFSDataType.SFS_OBJECT: ((SFSObject)w.Data).DumpTo(sb, indent); break;
                case SFSDataType.SFS_ARRAY: ((SFSArray)w.Data).DumpTo(sb, indent); break;
                default: sb.Append(Convert.ToString(w.Data, System.Globalization.CultureInfo.InvariantCulture)); break;
            }
        }
    }

    /// <summary>
    /// This interface holds only the members the game calls. The real ISFSObject also has IsNull,
    /// GetKeys and Size, and Put and Get methods for long, float and double values.
    /// </summary>
    public interface ISFSObject
    {
        bool ContainsKey(string key);
        string GetDump();

        void PutBool(string key, bool val);
        void PutByte(string key, byte val);
        void PutInt(string key, int val);
        void PutUtfString(string key, string val);
        void PutBoolArray(string key, bool[] val);
        void PutIntArray(string key, int[] val);
        void PutUtfStringArray(string key, string[] val);
        void PutSFSObject(string key, ISFSObject val);
        void PutSFSArray(string key, ISFSArray val);

        bool GetBool(string key);
        byte GetByte(string key);
        int GetInt(string key);
        string GetUtfString(string key);
        bool[] GetBoolArray(string key);
        int[] GetIntArray(string key);
        string[] GetUtfStringArray(string key);
        ISFSObject GetSFSObject(string key);
        ISFSArray GetSFSArray(string key);
    }

    /// <summary>
    /// Keyed, typed values. A missing key reads as the type's default (0, false, null); reading a key
    /// with a Get of another type than it was put with throws InvalidCastException.
    /// </summary>
    public class SFSObject : ISFSObject
    {
        private readonly Dictionary<string, SFSDataWrapper> m_data = new Dictionary<string, SFSDataWrapper>();

        public static SFSObject NewInstance()
        {
            return new SFSObject();
        }

        public bool ContainsKey(string key)
        {
            return m_data.ContainsKey(key);
        }

        public string GetDump()
        {
            StringBuilder sb = new StringBuilder();
            DumpTo(sb, 0);
            return sb.ToString();
        }

        internal void DumpTo(StringBuilder sb, int indent)
        {
            string pad = new string(' ', indent * 2);
            sb.Append("{\n");
            foreach (var kv in m_data)
            {
                sb.Append(pad).Append("  (").Append(SFSDataWrapper.TypeName(kv.Value.Type)).Append(") ").Append(kv.Key).Append(": ");
                SFSDataWrapper.Dump(sb, kv.Value, indent + 1);
                sb.Append('\n');
            }
            sb.Append(pad).Append('}');
        }

        internal Dictionary<string, SFSDataWrapper> Entries
        {
            get { return m_data; }
        }

        internal SFSObject DeepCopy()
        {
            SFSObject copy = new SFSObject();
            foreach (var kv in m_data)
            {
                copy.m_data[kv.Key] = kv.Value.DeepCopy();
            }
            return copy;
        }

        private void Put(string key, SFSDataType type, object val)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            // A null reference is kept as a NULL entry, so the key is present but reads as null.
            m_data[key] = val == null ? new SFSDataWrapper(SFSDataType.NULL, null) : new SFSDataWrapper(type, val);
        }

        private T Get<T>(string key, SFSDataType type)
        {
            SFSDataWrapper w;
            if (key == null || !m_data.TryGetValue(key, out w) || w.Type == SFSDataType.NULL)
            {
                return default(T);
            }
            if (w.Type != type)
            {
                throw new InvalidCastException(string.Format("SFSObject key '{0}' holds {1}, not {2}",
                    key, SFSDataWrapper.TypeName(w.Type), SFSDataWrapper.TypeName(type)));
            }
            return (T)w.Data;
        }

        public void PutBool(string key, bool val) { Put(key, SFSDataType.BOOL, val); }
        public void PutByte(string key, byte val) { Put(key, SFSDataType.BYTE, val); }
        public void PutInt(string key, int val) { Put(key, SFSDataType.INT, val); }
        public void PutUtfString(string key, string val) { Put(key, SFSDataType.UTF_STRING, val); }
        public void PutBoolArray(string key, bool[] val) { Put(key, SFSDataType.BOOL_ARRAY, val); }
        public void PutIntArray(string key, int[] val) { Put(key, SFSDataType.INT_ARRAY, val); }
        public void PutUtfStringArray(string key, string[] val) { Put(key, SFSDataType.UTF_STRING_ARRAY, val); }
        public void PutSFSObject(string key, ISFSObject val) { Put(key, SFSDataType.SFS_OBJECT, val); }
        public void PutSFSArray(string key, ISFSArray val) { Put(key, SFSDataType.SFS_ARRAY, val); }

        public bool GetBool(string key) { return Get<bool>(key, SFSDataType.BOOL); }
        public byte GetByte(string key) { return Get<byte>(key, SFSDataType.BYTE); }
        public int GetInt(string key) { return Get<int>(key, SFSDataType.INT); }
        public string GetUtfString(string key) { return Get<string>(key, SFSDataType.UTF_STRING); }
        public bool[] GetBoolArray(string key) { return Get<bool[]>(key, SFSDataType.BOOL_ARRAY); }
        public int[] GetIntArray(string key) { return Get<int[]>(key, SFSDataType.INT_ARRAY); }
        public string[] GetUtfStringArray(string key) { return Get<string[]>(key, SFSDataType.UTF_STRING_ARRAY); }
        public ISFSObject GetSFSObject(string key) { return Get<ISFSObject>(key, SFSDataType.SFS_OBJECT); }
        public ISFSArray GetSFSArray(string key) { return Get<ISFSArray>(key, SFSDataType.SFS_ARRAY); }
    }

    /// <summary>
    /// The real ISFSArray can also add and read ints, strings and other kinds by index; in this
    /// stub only SFS objects can be added or read.
    /// </summary>
    public interface ISFSArray
    {
        int Size();
        int Count { get; }
        void AddSFSObject(ISFSObject val);
        ISFSObject GetSFSObject(int index);
    }

    /// <summary>An ordered list of typed values; only SFSObject elements are used by the game.</summary>
    public class SFSArray : ISFSArray
    {
        private readonly List<SFSDataWrapper> m_data = new List<SFSDataWrapper>();

        public int Size()
        {
            return m_data.Count;
        }

        public int Count
        {
            get { return m_data.Count; }
        }

        public void AddSFSObject(ISFSObject val)
        {
            m_data.Add(val == null ? new SFSDataWrapper(SFSDataType.NULL, null) : new SFSDataWrapper(SFSDataType.SFS_OBJECT, val));
        }

        public ISFSObject GetSFSObject(int index)
        {
            SFSDataWrapper w = m_data[index];
            if (w.Type == SFSDataType.NULL)
            {
                return null;
            }
            if (w.Type != SFSDataType.SFS_OBJECT)
            {
                throw new InvalidCastException(string.Format("SFSArray element {0} holds {1}, not sfs_object",
                    index, SFSDataWrapper.TypeName(w.Type)));
            }
            return (ISFSObject)w.Data;
        }

        internal void DumpTo(StringBuilder sb, int indent)
        {
            string pad = new string(' ', indent * 2);
            sb.Append("[\n");
            for (int i = 0; i < m_data.Count; i++)
            {
                sb.Append(pad).Append("  (").Append(SFSDataWrapper.TypeName(m_data[i].Type)).Append(") ");
                SFSDataWrapper.Dump(sb, m_data[i], indent + 1);
                sb.Append('\n');
            }
            sb.Append(pad).Append(']');
        }

        internal List<SFSDataWrapper> Entries
        {
            get { return m_data; }
        }

        internal SFSArray DeepCopy()
        {
            SFSArray copy = new SFSArray();
            foreach (var w in m_data)
            {
                copy.m_data.Add(w.DeepCopy());
            }
            return copy;
        }
    }
}
