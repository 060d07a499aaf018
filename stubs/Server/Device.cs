// Stand-in for the hologram device on the LAN: UDP on 127.0.0.150:7788. It answers the remote's
// search ("quanxi:<address>[:<user>]") with "quanxi+127.0.0.150+<name>" to port 7789 of the sender,
// and prints and keeps every datagram it receives (the remote's commands "<user>:<cmd>:<angle>:<direction>[:<type>]").
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Server
{
    /// <summary>
    /// A background thread stores each datagram it receives. Dispose sets closed and disposes the
    /// socket, which ends the blocking Receive; the loop catches the resulting exception, sees
    /// closed and exits.
    /// </summary>
    sealed class Device : IDisposable
    {
        const string Address = "127.0.0.150";
        const string Name = "Hologram-150";
        readonly UdpClient udp;
        readonly List<string> got = new List<string>();
        volatile bool closed;

        public Device()
        {
            udp = new UdpClient(new IPEndPoint(IPAddress.Parse(Address), 7788));
            new Thread(Loop) { IsBackground = true, Name = "device" }.Start();
            Backend.Log("device \"" + Name + "\" on UDP " + Address + ":7788");
        }

        public IReadOnlyList<string> Commands
        {
            get { lock (got) { return got.ToArray(); } }
        }

        void Loop()
        {
            while (!closed)
            {
                try
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] b = udp.Receive(ref from);
                    if (closed)
                    {
                        break;
                    }
                    string s = Encoding.ASCII.GetString(b);
                    lock (got)
                    {
                        got.Add(s);
                    }
                    Backend.Log("device received \"" + s + "\" from " + from);
                    if (s.StartsWith("quanxi:"))
                    {
                        byte[] a = Encoding.ASCII.GetBytes("quanxi+" + Address + "+" + Name);
                        udp.Send(a, a.Length, new IPEndPoint(from.Address, 7789));
                    }
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                }
            }
        }

        public void Dispose()
        {
            closed = true;
            udp.Dispose();
        }
    }
}
