// Stands in for the brain, the TCP server that the egg talks to, written from the egg's side of
// the protocol; not the brain itself. It listens on the loopback, greets each egg with HELLOEGG#,
// waits for HELLOBRAIN#, says CONNECTED# and sends its addresses as one list (NEW#, an address a
// line, END#); each line typed on its standard input goes to every connected egg as a new list.
//   dotnet run --project stubs/Brain -- <port> [address ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Stubs
{
    public class Brain : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly String[] _addresses;
        private readonly List<StreamWriter> _eggs = new List<StreamWriter>();

        /// <summary>
        /// Listens on the loopback; port 0 takes a free one.
        /// </summary>
        public Brain(Int32 port, String[] addresses)
        {
            this._addresses = addresses;
            this._listener = new TcpListener(IPAddress.Loopback, port);
            this._listener.Start();
            this.Port = ((IPEndPoint)this._listener.LocalEndpoint).Port;
            Task.Run(this.Accept);
        }

        public Int32 Port { get; private set; }

        public static void Main(String[] args)
        {
            using (Brain brain = new Brain(Int32.Parse(args[0]), args.Skip(1).ToArray()))
            {
                Console.WriteLine("brain: listening on port " + brain.Port);
                for (String line = Console.ReadLine(); line != null; line = Console.ReadLine())
                {
                    brain.Send(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                }
            }
        }

        /// <summary>
        /// Sends the addresses to every connected egg as a new list.
        /// </summary>
        public void Send(String[] addresses)
        {
            lock (this._eggs)
            {
                foreach (StreamWriter egg in this._eggs)
                {
                    Brain.SendList(egg, addresses);
                }
            }
        }

        public void Dispose()
        {
            this._listener.Stop();
            lock (this._eggs)
            {
                this._eggs.ForEach(egg => egg.Dispose());
            }
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await this._listener.AcceptTcpClientAsync();
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    return;
                }
                _ = Task.Run(() => this.Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            StreamReader reader = new StreamReader(stream);
            StreamWriter egg = new StreamWriter(stream) { NewLine = "\r\n", AutoFlush = true };
            Console.WriteLine("brain: an egg connected");
            try
            {
                egg.WriteLine("HELLOEGG#");
                for (String line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    Console.WriteLine("brain: " + line);
                    if (line == "HELLOBRAIN#")
                    {
                        lock (this._eggs)
                        {
                            egg.WriteLine("CONNECTED#");
                            Brain.SendList(egg, this._addresses);
                            this._eggs.Add(egg);
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            lock (this._eggs)
            {
                this._eggs.Remove(egg);
            }
            client.Dispose();
            Console.WriteLine("brain: an egg left");
        }

        private static void SendList(StreamWriter egg, String[] addresses)
        {
            egg.WriteLine("NEW#");
            foreach (String address in addresses)
            {
                egg.WriteLine(address + "#");
            }
            egg.WriteLine("END#");
        }
    }
}
