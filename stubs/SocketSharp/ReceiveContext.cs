/*
 * Stand-in for SocketSharp's ReceiveContext (the library is not served here): one whole message
 * body as it came off the wire.
 */
namespace SocketSharp
{
    public class ReceiveContext
    {
        public byte[] Payload { get; }

        public ReceiveContext(byte[] payload)
        {
            Payload = payload;
        }
    }
}
