/*
 * Runs the client, the agent and the helper classes against a world server that is started inside
 * the test process and reached over loopback TCP. StartServer puts a listener on a background
 * thread, and Connect joins it with a fresh WorldServer client; the server gives each connection a
 * new world. One test plays a whole game through MainClass and watches the captured console for
 * the end message. Others check world setup through real requests, and check leaflet parsing, goal
 * counting and the agent's rule order with hand-built things and no server. The last test checks
 * which exception each kind of failure raises.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using WorldServerAgent;
using WorldServerLibrary;
using WorldServerLibrary.Exceptions;
using WorldServerLibrary.Model;
using Xunit;

namespace DalteVia.Tests
{
    public class DalteViaTests
    {
        /// <summary>
        /// Starts the stand-in world server in this process; port 0 takes a free one.
        /// </summary>
        static int StartServer(int port)
        {
            var listener = WorldServerStandIn.Program.Listen(port);
            // The thread is a background one because Serve never returns; a foreground thread
            // would keep the test run from ending.
            new Thread(() => WorldServerStandIn.Program.Serve(listener)) { IsBackground = true }.Start();
            // Reading the bound endpoint turns a requested port of 0 into the real free port that
            // was chosen.
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        static WorldServer Connect()
        {
            var world = new WorldServer("localhost", StartServer(0));
            world.Connect();
            return world;
        }

        /// <summary>
        /// The thing sits at (x, 0) and is named by colour and x, such as "Red20". Against a
        /// creature at the origin, its distance is therefore just x.
        /// </summary>
        static Thing Seen(int category, string color, double x)
        {
            return new Thing { CategoryId = category, Name = color + x, Material = new Material { Color = color }, X1 = x };
        }

        [Fact]
        public void TheGameRunsUntilEveryGoalIsDone()
        {
            StartServer(4011);
            var output = new StringWriter();
            // This redirects output for the whole process, so the game's messages, written from
            // its own thread, land in this writer.
            Console.SetOut(output);
            // Console.Out locks itself while the agent's thread writes to it.
            Func<string> text = () => { lock (Console.Out) return output.ToString(); };
            new MainClass();
            // This polls at most 600 times, 100 ms apart, so the game has about a minute to
            // finish.
            for (int i = 0; i < 600 && !text().Contains("THE GAME IS OVER !!!"); i++)
                Thread.Sleep(100);
            Assert.Contains("THE GAME IS OVER !!!", text());
        }

        [Fact]
        public void StartWorldPlacesFiveJewelsOfEachColourAndOneFoodInsideTheWalls()
        {
            WorldServer world = Connect();
            world.NewCreature(50, 50, 0, out _, out string name);
            var utils = new Utils();

            Assert.True(utils.StartWorld(world));

            List<Thing> seen = world.SendGetCreatureState(name).Skip(1).ToList();
            // 31 is 5 jewels for each of the 6 colours plus 1 food. Skip(1) drops the creature,
            // and the server's state reply lists only food and jewels, so bricks would not count.
            Assert.Equal(31, seen.Count);
            Assert.All(utils.ColorList, color => Assert.Equal(5, seen.Count(t => t.CategoryId == Thing.CategoryJewel && t.Material.Color == color)));
            Assert.Single(seen, t => t.CategoryId == Thing.CategoryFood);
            Assert.All(seen, t => Assert.True(t.X1 >= 70 && t.X1 <= 739 && t.Y1 >= 70 && t.Y1 <= 539));
        }

        [Fact]
        public void SetLeafletReadsEachColourWithItsCount()
        {
            var utils = new Utils();
            // Only Red 2 and Blue 1 are expected back, so the Leaflet 7 pair in between must be
            // dropped.
            utils.SetLeaflet(new Creature(), "Red 2 Leaflet 7 Blue 1");
            Assert.Equal(new[] { "Red 2", "Blue 1" }, utils.GoalsList.Select(g => g.Color + " " + g.NumRequest));

            utils = new Utils();
            // Neither null nor an empty string may throw, and together they must leave no goals.
            utils.SetLeaflet(new Creature(), null);
            utils.SetLeaflet(new Creature(), "");
            Assert.Empty(utils.GoalsList);
        }

        [Fact]
        public void UpdateCreatureCountsEachSackedJewelTowardOneGoal()
        {
            var utils = new Utils();
            var oss = new Creature();
            // The state is rebuilt on each call, so every UpdateCreature sees fresh goals. The
            // leaflets ask for Red 2, Red 1 and Blue 1: three Reds and one Blue in all.
            Func<List<Thing>> state = () => new List<Thing>
            {
                new Creature
                {
                    LeafletList = new List<Leaflet>
                    {
                        new Leaflet { GoalsList = new List<Goal> { new Goal { Color = "Red", NumRequest = 2 } } },
                        new Leaflet { GoalsList = new List<Goal> { new Goal { Color = "Red", NumRequest = 1 }, new Goal { Color = "Blue", NumRequest = 1 } } }
                    }
                }
            };

            oss.knapsack.Add(Seen(Thing.CategoryJewel, "Red", 0));
            Assert.False(utils.UpdateCreature(oss, state()));
            // One Red sacked out of the four jewels asked for leaves three open goals, one entry
            // for each jewel still wanted.
            Assert.Equal(new[] { "Red", "Red", "Blue" }, oss.ActiveGoals);

            oss.knapsack.Add(Seen(Thing.CategoryJewel, "Red", 0));
            Assert.False(utils.UpdateCreature(oss, state()));
            Assert.Equal(new[] { "Red", "Blue" }, oss.ActiveGoals);

            oss.knapsack.Add(Seen(Thing.CategoryJewel, "Red", 0));
            oss.knapsack.Add(Seen(Thing.CategoryJewel, "Blue", 0));
            // All three Reds and the Blue are now in the knapsack, so every goal is met and true
            // is returned.
            Assert.True(utils.UpdateCreature(oss, state()));
            Assert.Empty(oss.ActiveGoals);

            // A creature whose leaflets ask for nothing already counts as done.
            Assert.True(utils.UpdateCreature(new Creature(), new List<Thing> { new Creature() }));
        }

        [Fact]
        public void TheAgentTakesTheFirstRuleThatHolds()
        {
            // The creature stays at the origin, so each seen thing's distance equals its x.
            var agent = new ClarionAgent();
            agent.Oss.ActiveGoals.Add("Red");
            agent.Oss.Fuel = 300;
            Thing near = Seen(Thing.CategoryJewel, "Red", 20), far = Seen(Thing.CategoryJewel, "Red", 300);
            Thing blue = Seen(Thing.CategoryJewel, "Blue", 10), food = Seen(Thing.CategoryFood, "Red", 100);

            // The Red jewel at 20 is within 25, so it wins even though it is listed last. The Blue
            // one at 10 is ignored because Blue is not an active goal.
            Assert.Equal(ClarionAgentActionType.SackIt, agent.ChooseAction(new List<Thing> { far, blue, food, near }));
            Assert.Same(near, agent.SackItItem);

            // No wanted jewel is in reach and fuel 300 is below 400, so the food at (100, 0) is
            // chosen; its distance is 100.
            Assert.Equal(ClarionAgentActionType.GotoToFood, agent.ChooseAction(new List<Thing> { far, food }));
            Assert.Equal(new double[] { 100, 0, 100 }, agent.param_food);
            Assert.Equal(food.Name, agent.foodName);

            // Fuel of exactly 400 is not below 400, so the food rule fails and the Red jewel at
            // 300 is chosen.
            agent.Oss.Fuel = 400;
            Assert.Equal(ClarionAgentActionType.GoToStationary, agent.ChooseAction(new List<Thing> { blue, food, far }));
            Assert.Equal(new double[] { 300, 0 }, agent.param);

            // Things are seen but none is wanted, which gives OrientToEast; seeing nothing at all
            // gives GoToWheel.
            Assert.Equal(ClarionAgentActionType.OrientToEast, agent.ChooseAction(new List<Thing> { blue, food }));
            Assert.Equal(ClarionAgentActionType.GoToWheel, agent.ChooseAction(new List<Thing>()));
        }

        [Fact]
        public void ConnectionFailuresAndRefusedCommandsRaiseTheirErrors()
        {
            var listener = WorldServerStandIn.Program.Listen(0);
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping the listener frees a port where nothing listens, so the connect attempt
            // fails with a socket error, which is wrapped as WorldServerConnectionError.
            listener.Stop();
            Assert.Throws<WorldServerConnectionError>(() => new WorldServer("localhost", port).Connect());

            // The server finds no creature with id "unknown" and replies with an error line, which
            // Send raises as WorldServerInvalidArgument.
            Assert.Throws<WorldServerInvalidArgument>(() => Connect().SendStartCreature("unknown"));
        }
    }
}
