/*
 * Holds the per-connection state: its id, whether the handshake finished and the protocol version.
 * The handshake flag is volatile because threads outside the read loop also use it.
 */
namespace Lormetra.Mcp.Hosting
{
    internal sealed class McpSession
    {
        private volatile bool _handshakeCompleted;

        public McpSession(int connectionId)
        {
            ConnectionId = connectionId;
        }

        public int ConnectionId { get; }

        public bool HandshakeCompleted
        {
            get { return _handshakeCompleted; }
            set { _handshakeCompleted = value; }
        }

        public int ProtocolVersion { get; set; }
    }
}
