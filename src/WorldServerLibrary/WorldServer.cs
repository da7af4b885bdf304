using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using WorldServerLibrary.Exceptions;
using WorldServerLibrary.Model;

namespace WorldServerLibrary
{
    /// <summary>
    /// Client of the world server over TCP: each command is one request line and gets one reply
    /// line, "ok" with its result or "error" with the server's reason. Numbers are written in the
    /// invariant culture.
    /// </summary>
    public class WorldServer
    {
        string host;
        int port;
        TcpClient client;
        StreamReader reader;
        StreamWriter writer;

        public WorldServer(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        public bool IsConnected
        {
            get { return client != null && client.Connected; }
        }

        /// <summary>
        /// Opens the connection and returns a line that tells where it goes.
        /// </summary>
        public string Connect()
        {
            try
            {
                client = new TcpClient(host, port);
            }
            catch (SocketException e)
            {
                throw new WorldServerConnectionError(e.Message);
            }
            reader = new StreamReader(client.GetStream());
            writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
            return "Connected to the world server at " + host + ":" + port;
        }

        public void NewCreature(int x, int y, double pitch, out string id, out string name)
        {
            string[] reply = Send("creature", x, y, pitch).Split(' ');
            id = reply[0];
            name = reply[1];
        }

        public void NewBrick(int type, int x1, int y1, int x2, int y2)
        {
            Send("brick", type, x1, y1, x2, y2);
        }

        public void NewJewel(int type, int x, int y)
        {
            Send("jewel", type, x, y);
        }

        public void NewFood(int type, int x, int y)
        {
            Send("food", type, x, y);
        }

        public void SendStartCamera(string id)
        {
            Send("camera", id);
        }

        public void SendStartCreature(string id)
        {
            Send("start", id);
        }

        /// <summary>
        /// Has the server hand out leaflets; returns their goals as colour and count pairs,
        /// for example "Red 2 Blue 1 Green 1".
        /// </summary>
        public string SendLeaflet()
        {
            return Send("leaflet");
        }

        /// <summary>
        /// Returns the creature, with its leaflets, then each thing that it sees. The server
        /// separates the things by '|'; each is "category name colour x1 y1 x2 y2 pitch fuel",
        /// and the creature's leaflets follow as tokens such as "Red:2,Blue:1".
        /// </summary>
        public IList<Thing> SendGetCreatureState(string name)
        {
            var things = new List<Thing>();
            foreach (string item in Send("state", name).Split('|'))
            {
                string[] f = item.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                Thing thing = things.Count > 0 ? new Thing() : new Creature
                {
                    Fuel = Number(f[8]),
                    LeafletList = f.Skip(9).Select(leaflet => new Leaflet
                    {
                        GoalsList = leaflet.Split(',').Select(goal => goal.Split(':'))
                            .Select(goal => new Goal { Color = goal[0], NumRequest = int.Parse(goal[1]) }).ToList()
                    }).ToList()
                };
                thing.CategoryId = int.Parse(f[0]);
                thing.Name = f[1];
                thing.Material = new Material { Color = f[2] };
                thing.X1 = Number(f[3]);
                thing.Y1 = Number(f[4]);
                thing.X2 = Number(f[5]);
                thing.Y2 = Number(f[6]);
                thing.Pitch = Number(f[7]);
                things.Add(thing);
            }
            return things;
        }

        public void SendSetGoTo(string id, double vr, double vl, double x, double y)
        {
            Send("goto", id, vr, vl, x, y);
        }

        public void SendSetAngle(string id, double vr, double vl, double angle)
        {
            Send("angle", id, vr, vl, angle);
        }

        public void SendEatIt(string id, string foodName)
        {
            Send("eat", id, foodName);
        }

        /// <summary>
        /// Returns the name of the sacked jewel, or "" when nothing was sacked.
        /// </summary>
        public string SendSackIt(string id, string jewelName)
        {
            return Send("sack", id, jewelName);
        }

        /// <summary>
        /// Sends one request line and returns what follows "ok" in the reply.
        /// </summary>
        string Send(params object[] parts)
        {
            string reply;
            try
            {
                writer.WriteLine(string.Join(" ", parts.Select(p => Convert.ToString(p, CultureInfo.InvariantCulture))));
                reply = reader.ReadLine();
            }
            catch (IOException e)
            {
                throw new WorldServerConnectionError(e.Message);
            }
            if (reply == null)
                throw new WorldServerConnectionError("The server closed the connection");
            if (reply.StartsWith("error "))
                throw new WorldServerInvalidArgument(reply.Substring(6));
            return reply.Substring(2).Trim();
        }

        static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
