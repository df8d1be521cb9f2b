/*
 * Stand-in for SocketSharp's TCPConnection (the library is not served here). One TCP connection
 * that carries whole messages: each is a 4-byte little-endian length, then that many bytes. A
 * client builds it from an address and port; a server wraps a TcpClient it accepted. Either calls
 * ConnectAsync once its handlers are set; from then on a background loop reads messages and raises
 * OnReceive. A broken connection or a failed connect raises OnConnectionException.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace SocketSharp.Tcp
{
    public class TCPConnection
    {
        private readonly string host;
        private readonly int port;
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        private TcpClient accepted;
        private TcpClient client;
        private NetworkStream stream;

        public event Action OnConnected;
        public event Action<ReceiveContext> OnReceive;
        public event Action<Exception> OnConnectionException;

        /// <summary>
        /// How many more tries ConnectAsync makes, a second apart, after a failed one; a negative
        /// count keeps trying until the connect succeeds.
        /// </summary>
        public int ReconnectTryCount { get; set; }

        public bool Open => stream != null;

        public TCPConnection(string host, ushort port)
        {
            this.host = host;
            this.port = port;
        }

        public TCPConnection(TcpClient accepted)
        {
            this.accepted = accepted;
        }

        public async Task ConnectAsync()
        {
            if (accepted != null)
            {
                Attach(accepted);
                return;
            }
            for (int tries = 0; ; tries++)
            {
                var candidate = new TcpClient();
                try
                {
                    await candidate.ConnectAsync(host, port);
                    Attach(candidate);
                    return;
                }
                catch (Exception ex)
                {
                    candidate.Close();
                    OnConnectionException?.Invoke(ex);
                    if (ReconnectTryCount >= 0 && tries >= ReconnectTryCount) throw;
                    await Task.Delay(1000);
                }
            }
        }

        private void Attach(TcpClient connected)
        {
            client = connected;
            stream = connected.GetStream();
            OnConnected?.Invoke();
            var reading = stream;
            Task.Run(() => ReadLoop(connected, reading));
        }

        private async Task ReadLoop(TcpClient reader, NetworkStream from)
        {
            try
            {
                while (true)
                {
                    var header = await ReadExactly(from, 4);
                    var body = await ReadExactly(from, BitConverter.ToInt32(header, 0));
                    OnReceive?.Invoke(new ReceiveContext(body));
                }
            }
            catch (Exception ex)
            {
                reader.Close();
                if (client == reader) stream = null;
                OnConnectionException?.Invoke(ex);
            }
        }

        private static async Task<byte[]> ReadExactly(NetworkStream from, int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int got = await from.ReadAsync(buffer, read, count - read);
                if (got == 0) throw new EndOfStreamException("Connection closed by the other end");
                read += got;
            }
            return buffer;
        }

        public bool Send(byte[] payload)
        {
            try
            {
                SendAsync(payload).Wait();
                return true;
            }
            catch (Exception ex)
            {
                OnConnectionException?.Invoke(ex);
                return false;
            }
        }

        public async Task SendAsync(byte[] payload)
        {
            var to = stream ?? throw new InvalidOperationException("Not connected");
            var frame = new byte[4 + payload.Length];
            BitConverter.GetBytes(payload.Length).CopyTo(frame, 0);
            payload.CopyTo(frame, 4);
            await sendLock.WaitAsync();
            try
            {
                await to.WriteAsync(frame, 0, frame.Length);
            }
            finally
            {
                sendLock.Release();
            }
        }
    }
}
