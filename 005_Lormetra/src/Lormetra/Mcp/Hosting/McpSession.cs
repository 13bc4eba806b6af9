/*
 * Holds one connection's protocol state: its id, whether the handshake has completed, and a
 * protocol version number.
 */
namespace Lormetra.Mcp.Hosting
{
    /// <summary>
    /// Per-connection protocol state.
    /// </summary>
    internal sealed class McpSession
    {
        // Written and read from different threads.
        private volatile bool _handshakeCompleted;

        public McpSession(int connectionId)
        {
            ConnectionId = connectionId;
        }

        public int ConnectionId { get; }

        /// <summary>
        /// Reads and writes go through the volatile field, so a value set on one thread is seen by
        /// reads on another without taking a lock.
        /// </summary>
        public bool HandshakeCompleted
        {
            get { return _handshakeCompleted; }
            set { _handshakeCompleted = value; }
        }

        public int ProtocolVersion { get; set; }
    }
}
