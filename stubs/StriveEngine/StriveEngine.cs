// Stand-in for the StriveEngine network library, which cannot be had here: a small TCP text server
// with only the members that DranoRa calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using StriveEngine.Core;
using StriveEngine.Tcp.Server;

namespace StriveEngine
{
    public delegate void CbDelegate<T>(T arg);

    public delegate void CbDelegate<T1, T2>(T1 arg1, T2 arg2);

    public static class NetworkEngineFactory
    {
        /// <summary>
        /// A server on the port whose messages are cut at the helper's end tokens.
        /// </summary>
        public static ITcpServerEngine CreateTextTcpServerEngine(int port, DefaultTextContractHelper helper)
        {
            return new TextTcpServerEngine(port, helper);
        }
    }
}

namespace StriveEngine.Core
{
    public class DefaultTextContractHelper
    {
        /// <summary>
        /// The end tokens in UTF-8.
        /// </summary>
        public byte[][] EndTokens { get; private set; }

        public DefaultTextContractHelper(params string[] endTokens)
        {
            EndTokens = Array.ConvertAll(endTokens, Encoding.UTF8.GetBytes);
        }
    }
}

namespace StriveEngine.Tcp.Server
{
    public interface ITcpServerEngine : IDisposable
    {
        event CbDelegate<IPEndPoint> ClientConnected;
        event CbDelegate<IPEndPoint> ClientDisconnected;
        event CbDelegate<IPEndPoint, byte[]> MessageReceived;

        int MaxMessageSize { get; set; }

        void Initialize();
        void SendMessageToClient(IPEndPoint client, byte[] msg);
        void CloseClient(IPEndPoint client);
        void CloseAllClient();
    }

    internal class TextTcpServerEngine : ITcpServerEngine
    {
        private readonly int port;
        private readonly DefaultTextContractHelper helper;
        private readonly ConcurrentDictionary<IPEndPoint, TcpClient> clients = new ConcurrentDictionary<IPEndPoint, TcpClient>();
        private TcpListener listener;

        public event CbDelegate<IPEndPoint> ClientConnected;
        public event CbDelegate<IPEndPoint> ClientDisconnected;
        public event CbDelegate<IPEndPoint, byte[]> MessageReceived;

        public int MaxMessageSize { get; set; }

        public TextTcpServerEngine(int port, DefaultTextContractHelper helper)
        {
            this.port = port;
            this.helper = helper;
        }

        public void Initialize()
        {
            listener = new TcpListener(IPAddress.Any, port);
            // A new engine after a stop takes the port again at once.
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            new Thread(() => Accept(listener)) { IsBackground = true }.Start();
        }

        private void Accept(TcpListener from)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = from.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                IPEndPoint ipe = (IPEndPoint) client.Client.RemoteEndPoint;
                clients[ipe] = client;
                ClientConnected?.Invoke(ipe);
                if (clients.ContainsKey(ipe))
                {
                    new Thread(() => Receive(ipe, client)) { IsBackground = true }.Start();
                }
            }
        }

        private void Receive(IPEndPoint ipe, TcpClient client)
        {
            List<byte> pending = new List<byte>();
            byte[] chunk = new byte[4096];
            try
            {
                int read;
                while ((read = client.GetStream().Read(chunk, 0, chunk.Length)) > 0)
                {
                    for (int i = 0; i < read; i++)
                    {
                        pending.Add(chunk[i]);
                        foreach (byte[] token in helper.EndTokens)
                        {
                            if (EndsWith(pending, token))
                            {
                                MessageReceived?.Invoke(ipe, pending.ToArray());
                                pending.Clear();
                                break;
                            }
                        }
                    }
                    if (pending.Count > MaxMessageSize)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            if (Drop(ipe))
            {
                ClientDisconnected?.Invoke(ipe);
            }
        }

        private static bool EndsWith(List<byte> data, byte[] token)
        {
            if (token.Length == 0 || data.Count < token.Length)
            {
                return false;
            }
            for (int i = 0; i < token.Length; i++)
            {
                if (data[data.Count - token.Length + i] != token[i])
                {
                    return false;
                }
            }
            return true;
        }

        private bool Drop(IPEndPoint ipe)
        {
            TcpClient client;
            if (!clients.TryRemove(ipe, out client))
            {
                return false;
            }
            client.Close();
            return true;
        }

        public void SendMessageToClient(IPEndPoint client, byte[] msg)
        {
            TcpClient tcp;
            if (clients.TryGetValue(client, out tcp))
            {
                tcp.GetStream().Write(msg, 0, msg.Length);
            }
        }

        public void CloseClient(IPEndPoint client)
        {
            Drop(client);
        }

        public void CloseAllClient()
        {
            foreach (IPEndPoint ipe in clients.Keys)
            {
                Drop(ipe);
            }
        }

        public void Dispose()
        {
            if (listener != null)
            {
                listener.Stop();
                listener = null;
            }
            CloseAllClient();
        }
    }
}
