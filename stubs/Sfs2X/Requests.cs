// Stand-in for the SmartFoxServer 2X client API (Sfs2X.Requests): requests that hold their
// arguments, sent over loopback TCP to the stand-in server (Wire.cs, StandInServer.cs), written from
// what the game's scripts call. Not the real client library.
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace Sfs2X.Requests
{
    public interface IRequest
    {
    }

    public class LoginRequest : IRequest
    {
        public LoginRequest(string userName, string password, string zoneName, ISFSObject parameters)
        {
            UserName = userName;
            Password = password;
            ZoneName = zoneName;
            Parameters = parameters;
        }

        public string UserName { get; private set; }
        public string Password { get; private set; }
        public string ZoneName { get; private set; }
        public ISFSObject Parameters { get; private set; }

        public override string ToString()
        {
            return "LoginRequest(" + UserName + ", zone " + ZoneName + ")";
        }
    }

    public class ExtensionRequest : IRequest
    {
        public ExtensionRequest(string extCmd, ISFSObject parameters) : this(extCmd, parameters, null)
        {
        }

        public ExtensionRequest(string extCmd, ISFSObject parameters, Room room)
        {
            ExtCmd = extCmd;
            Parameters = parameters;
            Room = room;
        }

        public string ExtCmd { get; private set; }
        public ISFSObject Parameters { get; private set; }
        /// <summary>Null for a zone-level request.</summary>
        public Room Room { get; private set; }

        public override string ToString()
        {
            return "ExtensionRequest(" + ExtCmd + (Room != null ? ", room " + Room.Id : string.Empty) + ")";
        }
    }

    public class JoinRoomRequest : IRequest
    {
        /// <param name="id">The room's int id or its string name.</param>
        public JoinRoomRequest(object id, string pass)
        {
            Id = id;
            Password = pass;
        }

        public object Id { get; private set; }
        public string Password { get; private set; }

        public override string ToString()
        {
            return "JoinRoomRequest(" + Id + ")";
        }
    }

    public class LeaveRoomRequest : IRequest
    {
        public LeaveRoomRequest(Room room)
        {
            Room = room;
        }

        /// <summary>Null means the last joined room.</summary>
        public Room Room { get; private set; }

        public override string ToString()
        {
            return "LeaveRoomRequest(" + (Room != null ? Room.Id.ToString() : "last") + ")";
        }
    }
}
