/*
 * Sends length-prefixed frames from a raw TCP peer to SmartSocket in small, delayed chunks and
 * checks that ProtocolDispatcher hands each body to Lua's Connection:OnMessage whole and in order.
 * The test builds its own socket and dispatcher on the Lua state, pumps OnTick until the last
 * message arrives, then checks each stored message and that no extra one came.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Game.Logic;
using kernel;
using SLua;
using Xunit;

namespace Game.Tests
{
    [Collection("Game")]
    public class NetFramingTests
    {
        // A raw peer writes the frames in chunks of chunkSize bytes; the Lua Connection table must
        // get each message whole, in order.
        [Theory]
        [InlineData(3, new string[] { "héllo wörld" })]      // split across reads, header included
        public void MessagesArriveWhole(int chunkSize, string[] messages)
        {
            LuaSvrManager.GetInstance().Initialize(null, () => { });
            LuaState lua = LuaSvrManager.GetInstance().LuaState;
            // Connection must exist before the proxy and socket are built on it; OnMessage
            // appends, so Lua index i+1 holds message i.
            lua.doString("Connection = { msgs = {} } "
                + "function Connection:OnMessage(m) table.insert(self.msgs, m) end "
                + "function Connection:OnConnected(ok, reason) end "
                + "function Connection:OnClosed(reason) end");
            LuaTableProxy connection = new LuaTableProxy("Connection");
            SmartSocket socket = new SmartSocket(lua, connection);
            ProtocolDispatcher dispatcher = new ProtocolDispatcher(socket, lua, connection);

            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            socket.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            using (TcpClient peer = listener.AcceptTcpClient())
            {
                peer.NoDelay = true;
                List<byte> bytes = new List<byte>();
                foreach (string m in messages)
                {
                    byte[] body = Encoding.UTF8.GetBytes(m);
                    // The prefix is the body's byte count in the machine's byte order. For
                    // example, héllo wörld is 13 UTF-8 bytes, so its frame is 17 bytes and goes
                    // out as five writes of 3 and one of 2.
                    bytes.AddRange(BitConverter.GetBytes(body.Length));
                    bytes.AddRange(body);
                }
                byte[] all = bytes.ToArray();
                for (int i = 0; i < all.Length; i += chunkSize)
                {
                    peer.GetStream().Write(all, i, Math.Min(chunkSize, all.Length - i));
                    // The pause makes each chunk likely to arrive as its own read, so even the
                    // header is split.
                    Thread.Sleep(20);
                }

                string last = "return Connection.msgs[" + messages.Length + "]";
                // Up to 250 ticks of 20 ms each, stopping once the last message is in.
                for (int t = 0; t < 250 && lua.doString(last) == null; t++)
                {
                    dispatcher.OnTick();
                    Thread.Sleep(20);
                }
            }
            socket.Close();
            listener.Stop();

            for (int i = 0; i < messages.Length; i++)
            {
                Assert.Equal(messages[i], lua.doString("return Connection.msgs[" + (i + 1) + "]") as string);
            }
            Assert.Null(lua.doString("return Connection.msgs[" + (messages.Length + 1) + "]"));
        }
    }
}
