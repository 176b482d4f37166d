// A stand-in for the game's server, written for this project: it seats the players, hands each the spawns and
// the bricks, starts the game when all have joined, then passes each player's bombs and moves to the others.
// Usage: Server <players> [port]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Xml.Linq;
using NezBomber.Library;

namespace NezBomber.Server
{
    public static class Program
    {
        public static Random random = new Random();

        public static void Main(string[] args)
        {
            int players = int.Parse(args[0]);
            int port = args.Length > 1 ? int.Parse(args[1]) : 2048;

            // One brick or none for each Destructables object of the map, the same for every player
            int destructables = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Content/Maps/level1.tmx"))
                .Descendants("objectgroup").First(group => (string)group.Attribute("name") == "Destructables").Elements("object").Count();
            int[] spawns = { 0, 1, 2, 3 };
            for (int i = spawns.Length - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                (spawns[i], spawns[j]) = (spawns[j], spawns[i]);
            }
            var startLocations = new StartLocations(spawns);
            var drawBricks = new DrawBricks(Enumerable.Range(0, destructables).Select(i => random.Next(2)).ToArray());

            var formatter = new BinaryFormatter { Binder = new MessageBinder() };
            var seated = new List<NetworkStream>();
            var listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            Console.WriteLine("Waiting for " + players + " players on port " + port);

            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                NetworkStream stream = client.GetStream();

                // A greeting comes at once; a player waits to be told where it stands
                for (int wait = 0; wait < 30 && !stream.DataAvailable; wait++)
                    Thread.Sleep(10);
                if (stream.DataAvailable && formatter.Deserialize(stream) is Request)
                {
                    formatter.Serialize(stream, new Response());
                    continue;
                }

                lock (seated)
                {
                    if (seated.Count == players)
                    {
                        client.Close();
                        continue;
                    }
                    formatter.Serialize(stream, startLocations);
                    formatter.Serialize(stream, drawBricks);
                    formatter.Serialize(stream, new ClientSetup(players, seated.Count));
                    seated.Add(stream);
                    Console.WriteLine("Player " + (seated.Count - 1) + " joined");
                    if (seated.Count == players)
                        foreach (var player in seated)
                            formatter.Serialize(player, new StartGame());
                }
                new Thread(() => relay(stream, seated)) { IsBackground = true }.Start();
            }
        }

        // Everything a player sends goes to every other player, until it leaves
        private static void relay(NetworkStream from, List<NetworkStream> seated)
        {
            var formatter = new BinaryFormatter { Binder = new MessageBinder() };
            try
            {
                while (true)
                {
                    object message = formatter.Deserialize(from);
                    lock (seated)
                        foreach (var player in seated)
                            if (player != from)
                                formatter.Serialize(player, message);
                }
            }
            catch (Exception)
            {
                lock (seated)
                    seated.Remove(from);
                Console.WriteLine("A player left");
            }
        }
    }
}
