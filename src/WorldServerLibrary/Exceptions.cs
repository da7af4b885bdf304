using System;

namespace WorldServerLibrary.Exceptions
{
    /// <summary>
    /// Raised when the world server refuses a command; the message is the server's reason.
    /// </summary>
    public class WorldServerInvalidArgument : Exception
    {
        public WorldServerInvalidArgument(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Raised when the world server cannot be reached or the connection breaks.
    /// </summary>
    public class WorldServerConnectionError : Exception
    {
        public WorldServerConnectionError(string message) : base(message)
        {
        }
    }
}
