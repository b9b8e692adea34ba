using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace SoftwareUpdater.Tests
{
    /// <summary>
    /// A TCP relay on a port of its own to the backend stand-in, which a test cuts and starts
    /// again, as when the backend is out of reach for a while. Counts the connections it carried.
    /// </summary>
    public sealed class Relay : IDisposable
    {
        private readonly int _backendPort;
        private readonly List<TcpClient> _open = new List<TcpClient>();
        private TcpListener _listener;

        public int Port { get; }

        public int Connections { get; private set; }

        public string Url => "ws://127.0.0.1:" + Port;

        public Relay(string backendUrl)
        {
            _backendPort = new Uri(backendUrl).Port;
            Port = TestEnvironment.FreePort();
            Start();
        }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, Port);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            Accept(_listener);
        }

        private async void Accept(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                var backend = new TcpClient();
                await backend.ConnectAsync(IPAddress.Loopback, _backendPort);
                lock (_open)
                {
                    _open.Add(client);
                    _open.Add(backend);
                    Connections++;
                }
                _ = client.GetStream().CopyToAsync(backend.GetStream());
                _ = backend.GetStream().CopyToAsync(client.GetStream());
            }
        }

        /// <summary>
        /// Closes every connection and stops listening: nothing reaches the backend until Start.
        /// </summary>
        public void Cut()
        {
            _listener.Stop();
            lock (_open)
            {
                _open.ForEach(c => c.Close());
                _open.Clear();
            }
        }

        public void Dispose() => Cut();
    }
}
