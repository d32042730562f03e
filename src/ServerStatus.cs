/*
 * Checks the game server by opening a TCP connection to it: Online with the milliseconds the
 * connect took, Offline when the host is empty or the connect fails or times out.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace MuLauncher
{
    static class ServerStatus
    {
        const int TimeoutMs = 4000;

        public static async Task<Tuple<ServerState, int>> CheckAsync(string host, int port)
        {
            if (string.IsNullOrEmpty(host)) return Tuple.Create(ServerState.Offline, 0);
            using (TcpClient client = new TcpClient())
            {
                Stopwatch watch = Stopwatch.StartNew();
                try
                {
                    Task connect = client.ConnectAsync(host, port);
                    if (await Task.WhenAny(connect, Task.Delay(TimeoutMs)) == connect)
                    {
                        // Rethrows a failed connect, which counts as Offline below.
                        await connect;
                        return Tuple.Create(ServerState.Online, (int)watch.ElapsedMilliseconds);
                    }
                }
                catch (Exception) { }
                return Tuple.Create(ServerState.Offline, 0);
            }
        }
    }
}
