/*
 * Shares one process-wide dictionary of connected sockets, keyed by string.
 */
using SocketLibrary;
using System.Collections.Generic;

namespace ralnoTia.GlobalCache
{
    public class SocketCache
    {
        public static Dictionary<string, ConnectedSocket> socketClientConnectionList = new Dictionary<string, ConnectedSocket>();
    }
}
