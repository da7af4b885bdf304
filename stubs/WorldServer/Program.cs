// A stand-in for the world server, the separate simulation program that DalteVia drives. It keeps a
// plain 800 by 600 world for each client, moves its creatures a step at each state request, and
// draws nothing. Each request is one line of space-separated words, answered by one line: "ok" with
// the result, or "error" with the reason.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace WorldServerStandIn
{
    /// <summary>
    /// A thing of the world; the fields after Y2 serve creatures only.
    /// </summary>
    class Item
    {
        public int Category;
        public string Name;
        public string Color;
        public double X1;
        public double Y1;
        public double X2;
        public double Y2;
        public string Id;
        public double Pitch;
        public double Fuel;
        public double Speed;
        public bool Started;
        public bool GoingTo;
        public double TargetX;
        public double TargetY;
        public List<string> Leaflets = new List<string>();
    }

    /// <summary>
    /// Listens on localhost, at port 4011 or the one given, and serves one client after another,
    /// each in a new world.
    /// </summary>
    public class Program
    {
        const int Creature = 0, Brick = 1, Food = 2, Jewel = 3;
        /// <summary>
        /// Units moved in one step for each unit of wheel speed.
        /// </summary>
        const double Scale = 5;
        static readonly string[] Colors = { "Red", "Green", "Blue", "Yellow", "Magenta", "White" };

        List<Item> items = new List<Item>();
        Random random = new Random();
        int count;

        public static void Main(string[] args)
        {
            TcpListener listener = Listen(args.Length > 0 ? int.Parse(args[0]) : 4011);
            Console.WriteLine("World server stand-in listening on port " + ((IPEndPoint)listener.LocalEndpoint).Port);
            Serve(listener);
        }

        public static TcpListener Listen(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            return listener;
        }

        public static void Serve(TcpListener listener)
        {
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    var world = new Program();
                    var reader = new StreamReader(client.GetStream());
                    var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                    try
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                            writer.WriteLine(world.Answer(line.Split(' ')));
                    }
                    catch (IOException)
                    {
                        // The client went away; wait for the next one.
                    }
                }
            }
        }

        string Answer(string[] r)
        {
            try
            {
                Item creature;
                switch (r[0])
                {
                    case "creature":
                        creature = Add(Creature, "None", r[1], r[2], r[1], r[2]);
                        creature.Id = count.ToString();
                        creature.Pitch = Number(r[3]);
                        creature.Fuel = 1000;
                        return "ok " + creature.Id + " " + creature.Name;
                    case "brick":
                        return "ok " + Add(Brick, "None", r[2], r[3], r[4], r[5]).Name;
                    case "jewel":
                        int type = int.Parse(r[1]);
                        if (type < 0 || type >= Colors.Length)
                            return "error jewel type " + r[1] + " is not 0 to 5";
                        return "ok " + Add(Jewel, Colors[type], r[2], r[3], r[2], r[3]).Name;
                    case "food":
                        return "ok " + Add(Food, "None", r[2], r[3], r[2], r[3]).Name;
                    case "camera":
                        Find(r[1], false);
                        return "ok";
                    case "start":
                        Find(r[1], false).Started = true;
                        return "ok";
                    case "leaflet":
                        return "ok " + HandOutLeaflets().Replace(':', ' ').Replace(',', ' ');
                    case "state":
                        creature = Find(r[1], true);
                        if (creature.Started)
                            Step(creature);
                        return "ok " + Describe(creature) + " " + string.Join(" ", creature.Leaflets) + string.Concat(
                            items.Where(i => i.Category == Food || i.Category == Jewel).Select(i => " | " + Describe(i)));
                    case "goto":
                    case "angle":
                        creature = Find(r[1], false);
                        if (r[0] == "goto")
                        {
                            double x = Coordinate(r[4], 800);
                            creature.TargetY = Coordinate(r[5], 600);
                            creature.TargetX = x;
                        }
                        else
                            creature.Pitch = Number(r[4]) * 180 / Math.PI;
                        creature.GoingTo = r[0] == "goto";
                        creature.Speed = (Number(r[2]) + Number(r[3])) / 2;
                        return "ok";
                    case "eat":
                    case "sack":
                        creature = Find(r[1], false);
                        Item thing = items.FirstOrDefault(i => i.Name == r[2] && i.Category == (r[0] == "eat" ? Food : Jewel)
                            && Distance(i, creature.X1, creature.Y1) <= 30);
                        if (thing == null)
                            return "ok";
                        items.Remove(thing);
                        if (thing.Category == Jewel)
                            return "ok " + thing.Name;
                        creature.Fuel = 1000;
                        return "ok";
                }
                return "error unknown command " + r[0];
            }
            catch (Exception e)
            {
                return "error " + e.Message;
            }
        }

        Item Add(int category, string color, string x1, string y1, string x2, string y2)
        {
            var item = new Item
            {
                Category = category,
                Name = new[] { "Creature", "Brick", "Food", "Jewel" }[category] + "_" + ++count,
                Color = color,
                X1 = Coordinate(x1, 800),
                Y1 = Coordinate(y1, 600),
                X2 = Coordinate(x2, 800),
                Y2 = Coordinate(y2, 600)
            };
            items.Add(item);
            return item;
        }

        /// <summary>
        /// Finds a creature by its name, or else by its id.
        /// </summary>
        Item Find(string key, bool byName)
        {
            Item creature = items.FirstOrDefault(i => i.Category == Creature && (byName ? i.Name : i.Id) == key);
            if (creature == null)
                throw new ArgumentException("no creature " + (byName ? "named " : "with id ") + key);
            return creature;
        }

        /// <summary>
        /// Gives each creature 3 leaflets of 3 jewels each, asking no colour more than 5 times in
        /// all, and returns them as "Red:2,Blue:1 Green:3 ...".
        /// </summary>
        string HandOutLeaflets()
        {
            foreach (Item creature in items.Where(i => i.Category == Creature))
            {
                int[] asked = new int[Colors.Length];
                creature.Leaflets.Clear();
                for (int l = 0; l < 3; l++)
                {
                    var drawn = new List<int>();
                    while (drawn.Count < 3)
                    {
                        int color = random.Next(Colors.Length);
                        if (asked[color] < 5)
                        {
                            asked[color]++;
                            drawn.Add(color);
                        }
                    }
                    creature.Leaflets.Add(string.Join(",", drawn.Distinct().Select(c => Colors[c] + ":" + drawn.Count(d => d == c))));
                }
            }
            return string.Join(" ", items.SelectMany(i => i.Leaflets));
        }

        /// <summary>
        /// Moves a creature one step toward its go-to target, or along its heading, inside the
        /// 10-unit walls; each unit moved burns one unit of fuel.
        /// </summary>
        void Step(Item creature)
        {
            double step = creature.Speed * Scale;
            if (creature.GoingTo)
            {
                double left = Distance(creature, creature.TargetX, creature.TargetY);
                if (left > 0)
                    creature.Pitch = Math.Atan2(creature.TargetY - creature.Y1, creature.TargetX - creature.X1) * 180 / Math.PI;
                step = Math.Min(step, left);
            }
            double x = Math.Clamp(creature.X1 + step * Math.Cos(creature.Pitch * Math.PI / 180), 10, 790);
            double y = Math.Clamp(creature.Y1 + step * Math.Sin(creature.Pitch * Math.PI / 180), 10, 590);
            creature.Fuel = Math.Max(0, creature.Fuel - Distance(creature, x, y));
            creature.X1 = creature.X2 = x;
            creature.Y1 = creature.Y2 = y;
        }

        static string Describe(Item i)
        {
            return string.Join(" ", new object[] { i.Category, i.Name, i.Color, i.X1, i.Y1, i.X2, i.Y2, i.Pitch, i.Fuel }
                .Select(o => Convert.ToString(o, CultureInfo.InvariantCulture)));
        }

        static double Distance(Item i, double x, double y)
        {
            return Math.Sqrt(Math.Pow(i.X1 - x, 2) + Math.Pow(i.Y1 - y, 2));
        }

        static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a coordinate and refuses it outside 0 to the world's size.
        /// </summary>
        static double Coordinate(string text, double size)
        {
            double value = Number(text);
            if (value < 0 || value > size)
                throw new ArgumentException("coordinate " + text + " is outside 0 to " + size);
            return value;
        }
    }
}
