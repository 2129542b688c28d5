using Game.Logic;
using SLua;

namespace kernel
{
    /// <summary>
    /// Hands what SmartSocket queued to the Lua table Connection, on the frame thread:
    /// OnMessage(body), OnConnected(true) or OnConnected(false, reason), OnClosed(reason).
    /// </summary>
    public class ProtocolDispatcher
    {
        private readonly SmartSocket socket;
        private readonly LuaTableProxy connection;

        public ProtocolDispatcher(SmartSocket socket, LuaState luaState, LuaTableProxy connection)
        {
            this.socket = socket;
            this.connection = connection;
        }

        /// <summary>
        /// Called every frame; delivers every queued event in order.
        /// </summary>
        public void OnTick()
        {
            string kind;
            string data;
            while (socket.TryDequeue(out kind, out data))
            {
                switch (kind)
                {
                    case SmartSocket.Message:
                        connection.CallMethod("OnMessage", data);
                        break;
                    case SmartSocket.Connected:
                        connection.CallMethod("OnConnected", true);
                        break;
                    case SmartSocket.ConnectFailed:
                        connection.CallMethod("OnConnected", false, data);
                        break;
                    default:
                        connection.CallMethod("OnClosed", data);
                        break;
                }
            }
        }
    }
}
