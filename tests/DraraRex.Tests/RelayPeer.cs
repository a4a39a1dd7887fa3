using System;
using System.Diagnostics;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DraraRex.Tests
{
    /// <summary>A bare relay client in the place of the other copy of the program.</summary>
    sealed class RelayPeer : IDisposable
    {
        private readonly ClientWebSocket ws = new ClientWebSocket();
        private Task<string> pending;

        public RelayPeer()
        {
            ws.ConnectAsync(new Uri("ws://localhost:3020/ws"), CancellationToken.None).Wait();
        }

        public void Send(string json)
        {
            ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(json)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        }

        /// <summary>The next message of this type, passing over others; null when none comes within the time.</summary>
        public string Receive(string type, int milliseconds = 20000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                if (pending == null) pending = ReceiveAsync();
                int left = milliseconds - (int)watch.ElapsedMilliseconds;
                if (left <= 0 || !pending.Wait(left)) return null;
                string message = pending.Result;
                pending = null;
                if (message.Contains("\"type\":\"" + type + "\"")) return message;
            }
        }

        private async Task<string> ReceiveAsync()
        {
            byte[] buffer = new byte[65536];
            using (MemoryStream message = new MemoryStream())
            {
                WebSocketReceiveResult result;
                do
                {
                    result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    message.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage);
                return Encoding.UTF8.GetString(message.ToArray());
            }
        }

        public void Dispose()
        {
            ws.Dispose();
        }
    }
}
