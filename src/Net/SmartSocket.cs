using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Game.Logic;
using SLua;

namespace kernel
{
    /// <summary>
    /// The client's TCP link, driven from Lua through ctx.Socket. A message on the wire is a
    /// 4-byte little-endian length, then the UTF-8 body. Connecting and reading run on a
    /// background thread; what they see (connect result, messages, the end of the link) waits in
    /// a queue that ProtocolDispatcher empties on the frame thread.
    /// </summary>
    public class SmartSocket
    {
        // Event kinds in the queue; the value is the message body or the reason.
        internal const string Message = "message";
        internal const string Connected = "connected";
        internal const string ConnectFailed = "connect failed";
        internal const string Closed = "closed";

        private readonly object gate = new object();
        private readonly ConcurrentQueue<KeyValuePair<string, string>> events = new ConcurrentQueue<KeyValuePair<string, string>>();
        // The current link; null when there is none. A background thread whose client is no
        // longer this one queues nothing more.
        private TcpClient client;

        public SmartSocket(LuaState luaState, LuaTableProxy connection)
        {
        }

        /// <summary>
        /// Returns at once; the result comes later as OnConnected. An open link is closed first.
        /// </summary>
        public void Connect(string host, int port)
        {
            Close();
            TcpClient c = new TcpClient();
            c.NoDelay = true;
            lock (gate)
            {
                client = c;
            }
            Thread thread = new Thread(() => Run(c, host, port));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Writes one framed message. Dropped when the link is not connected; a write error ends
        /// the link with OnClosed(error).
        /// </summary>
        public void Send(string data)
        {
            TcpClient c = client;
            if (c == null || !c.Connected)
            {
                return;
            }
            byte[] body = Encoding.UTF8.GetBytes(data);
            byte[] frame = new byte[4 + body.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, body.Length);
            body.CopyTo(frame, 4);
            try
            {
                c.GetStream().Write(frame, 0, frame.Length);
            }
            catch (Exception e)
            {
                End(c, Closed, e.Message);
            }
        }

        /// <summary>
        /// Queues OnClosed("closed") when a link was open or connecting; nothing otherwise.
        /// </summary>
        public void Close()
        {
            TcpClient c = client;
            if (c != null)
            {
                End(c, Closed, "closed");
            }
        }

        internal bool TryDequeue(out string kind, out string data)
        {
            KeyValuePair<string, string> e;
            bool found = events.TryDequeue(out e);
            kind = e.Key;
            data = e.Value;
            return found;
        }

        private void Run(TcpClient c, string host, int port)
        {
            try
            {
                c.Connect(host, port);
            }
            catch (Exception e)
            {
                End(c, ConnectFailed, e.Message);
                return;
            }
            Post(c, Connected, null);

            string reason;
            try
            {
                NetworkStream stream = c.GetStream();
                byte[] head = new byte[4];
                while (true)
                {
                    // Exact reads: a message split across reads waits for its rest, and a read
                    // holding two messages is taken one frame at a time.
                    stream.ReadExactly(head, 0, 4);
                    byte[] body = new byte[BinaryPrimitives.ReadInt32LittleEndian(head)];
                    stream.ReadExactly(body, 0, body.Length);
                    Post(c, Message, Encoding.UTF8.GetString(body));
                }
            }
            catch (EndOfStreamException)
            {
                reason = "peer closed";
            }
            catch (Exception e)
            {
                reason = e.Message;
            }
            End(c, Closed, reason);
        }

        private void Post(TcpClient c, string kind, string data)
        {
            lock (gate)
            {
                if (client == c)
                {
                    events.Enqueue(new KeyValuePair<string, string>(kind, data));
                }
            }
        }

        // Ends the link c once: the first caller queues its event, later ones (or a stale
        // thread) queue nothing.
        private void End(TcpClient c, string kind, string reason)
        {
            lock (gate)
            {
                if (client == c)
                {
                    client = null;
                    events.Enqueue(new KeyValuePair<string, string>(kind, reason));
                }
            }
            c.Dispose();
        }
    }
}
