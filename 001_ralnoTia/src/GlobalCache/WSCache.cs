/*
 * Holds one shared WebSocket server; it is null until assigned, and each assignment takes a lock.
 */
using WebSocketService;

namespace ralnoTia.GlobalCache
{
    public class WSCache
    {
        private static object lockme = new object();
        private static WSServer _WS = null;
        public static WSServer WS
        {
            get { return _WS; }
            set { lock (lockme) { _WS = value; } }
        }
    }
}
