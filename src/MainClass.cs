using System;
using WorldServerAgent;
using WorldServerLibrary;
using System.Collections.Generic;
using System.Linq;
using WorldServerLibrary.Model;
using WorldServerLibrary.Exceptions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Globalization;

namespace DalteVia
{
    /// <summary>
    /// En esta clase se implementa la logica del controlador del agente desde
    /// su creación, inicialización y ciclo de vida.
    /// </summary>
    class MainClass
    {
        ClarionAgent agent;
        Utils utils;

        WorldServer worldServer = null;
        string creatureId = String.Empty;
        string creatureName = string.Empty;

        double prad = 0;

        string lastSackedName = "";
        /// <summary>
        /// En el constructor de la clase se crea el agente y el evento para adquirir la información
        /// sensorial.
        /// 
        /// Cuando se dispara el evento:
        /// Se obtiene la posición del agente, se extrae la información sensorial, se actualiza el 
        /// modelo del agente y se envia la información sensorial del agente.
        /// </summary>
        public MainClass()
        {
            Console.WriteLine("Clarion Demo V0.3");
            agent = new ClarionAgent();

            //Nuevo Evento para el ingreso de información extraida de la simulación
            agent.OnNewVisualSensorialInformation += new InputVisualSensorialInformationEventHandler(agent_OnNewVisualSensorialInformation);

            //Nuevo Evento de acciones externas el cuerpo del agente, controlador, llanta, ventilador.
            agent.OnNewExternalActionSelected += new OutputActionChunkEventHandler(agent_OnNewExternalActionSelected);
           
           //trayendo el utils
            utils = new Utils();

            try
            {
                worldServer = new WorldServer("localhost", 4011);
                string result = worldServer.Connect();
                if (worldServer != null && worldServer.IsConnected)
                {
                    Console.Out.WriteLine("[SUCCESS] " + result + "\n");
                    // The creature is spawned at (50, 50), inside the walls, with an initial angle
                    // of 0.
                    worldServer.NewCreature(50, 50, 0, out creatureId, out creatureName);
                    agent.Oss.Name = creatureId;
                    agent.Oss.LongName = creatureName;
                    Console.Out.WriteLine("Creature created ID: " + agent.Oss.Name
                                                                  + "Name: " + agent.Oss.LongName);

                    //start del mundo
                    if (!utils.StartWorld(worldServer))
                        return;

                    // Camera, start and leaflet calls need a valid creature id, so they are
                    // skipped when none was returned.
                    if (!string.IsNullOrWhiteSpace(creatureId))
                    {
                        worldServer.SendStartCamera(creatureId);//pone la camara
                        worldServer.SendStartCreature(creatureId);//comienza la criatura
                        //Tomar el leaflet del Agente, asignarlo a la criatura
                        //inicializar el conjunto de metas del agente.
                        var leaflet = worldServer.SendLeaflet();
                        utils.SetLeaflet(agent.Oss, leaflet);
                    }
                    // The agent starts only after the creature exists and its leaflet goals are
                    // set, because the sensor event reads the creature state on every cycle.
                    agent.Run();
                    Console.Out.WriteLine("Running Simulation ...\n");
                }
            }
            catch (WorldServerInvalidArgument e)
            {
                Console.Out.WriteLine(string.Format("[ERROR] Invalid Argument: {0}\n", e.Message));
            }
            catch (WorldServerConnectionError e)
            {
                Console.Out.WriteLine(string.Format("[ERROR] Is is not possible to connect to server: {0}\n", e.Message));

            }
            catch (Exception e)
            {
                Console.Out.WriteLine(string.Format("[ERROR] Unknown Error: {0}\n", e.Message));
            }
        }
     
        /// <summary>
        /// Método principal.
        /// </summary>
        public static void Main(string[] args)
        {
            new MainClass();
        }

        /// <summary>
        /// Agents the_ on new visual sensatorial information.
        /// </summary>
        /// <returns>The_ on new visual sensatorial information.</returns>
        IList<Thing> agent_OnNewVisualSensorialInformation()
        {
            IList<Thing> fullState = null;
            if (worldServer != null && worldServer.IsConnected)
            {
                fullState = worldServer.SendGetCreatureState(creatureName);
               
                //extraer el angulo sin grados
                prad = (System.Math.PI /180) * fullState.First().Pitch;
                while (prad > System.Math.PI) prad -= 2 * System.Math.PI;
                while (prad < -System.Math.PI) prad += 2 * System.Math.PI;

            }


            //si acaban las metas, no hay mas que hacer
            if (fullState != null && utils.UpdateCreature(agent.Oss, fullState))
            {
                Console.Out.WriteLine("GOALS COMPLETED !!!");
                Console.Out.WriteLine("--------------------------");
                Console.Out.WriteLine("THE GAME IS OVER !!!");
                Console.Out.WriteLine("--------------------------");
                // When the game is over, the creature is sent to its own current position with
                // both wheel speeds at 0. This stops it before the agent is aborted.
                worldServer.SendSetGoTo(creatureId, 0, 0, agent.Oss.X1, agent.Oss.Y1);
                agent.Abort(false);
               
            }
            return fullState;
        }

        /// <summary>
        /// En este evento se reaccion a las salidas de información del agente, es decir, a la elección de
        /// ejecutar una acción por parte del agente.
        /// </summary>
        /// <param name="externalAction">External action.</param>
        void agent_OnNewExternalActionSelected(ClarionAgentActionType externalAction)
        {
            // This sets the en-US culture on whichever thread raises the action event, so doubles
            // sent to the server use '.' as the decimal separator.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

            if (worldServer != null && worldServer.IsConnected)
            {
                switch (externalAction)
                {
                    //acciones del draganobot
                    case ClarionAgentActionType.GoToWheel:
                        // Each wheel action turns the creature by a fixed 0.00314 rad (about
                        // 0.18°) more than its last reported angle. The result is wrapped again so
                        // a turn past π carries on from -π.
                        double newAngle = prad + 0.0031415926535897933;
                        while (newAngle > System.Math.PI) newAngle -= 2 * System.Math.PI;
                        while (newAngle < -System.Math.PI) newAngle += 2 * System.Math.PI;
                        worldServer.SendSetAngle(creatureId, 0, 0, newAngle);
                        break;
                    case ClarionAgentActionType.OrientToEast:
                        worldServer.SendSetAngle(creatureId, 2, 2, prad);
                        break;
                    case ClarionAgentActionType.GoToStationary:
                        //mientras no reciban una nueva trayectoria => stationary
                        worldServer.SendSetGoTo(creatureId, 2, 2, agent.param[0], agent.param[1]);
                        break;
                    case ClarionAgentActionType.GotoToFood:
                        //mientras no reciban una nueva trayectoria => stationary
                        worldServer.SendSetGoTo(creatureId, 2, 2, agent.param_food[0], agent.param_food[1]);
                        // Eating is requested only when the third food parameter is below 25.
                        // Otherwise the creature just keeps moving toward the food coordinates.
                        if (agent.param_food[2] < 25)
                            worldServer.SendEatIt(creatureId, agent.foodName);
                        break;
                    case ClarionAgentActionType.SackIt:
                        var name = worldServer.SendSackIt(creatureId, agent.SackItItem.Name);
                        // The item goes into the knapsack only when the server returns a non-empty
                        // name that differs from the last one stored. A repeated SackIt for the
                        // same item therefore adds it once.
                        if (name.Length > 0
                            && !name.Equals(lastSackedName))
                        {
                            // The name is trimmed before storing because goal matching compares
                            // trimmed colour strings.
                            agent.SackItItem.Name = agent.SackItItem.Name.Trim();
                            agent.Oss.knapsack.Add(agent.SackItItem);
                            lastSackedName = name;
                        }

                        break;

                }//end switch

            }//end if
        }//end method



    }//end class

    /// <summary>
    /// Clase para trabajos varios
    /// </summary>
    public class Utils
    {
        public IList<Goal> GoalsList;
        public string[] ColorList;

        public Utils()
        {
            GoalsList = new List<Goal>();
            // The order here matches the ColorsType enum.
            ColorList = new string[] { "Red", "Green", "Blue", "Yellow", "Magenta", "White" };
        }
        public enum ColorsType
        { Red, Green, Blue, Yellow, Magenta, White }


        public bool StartWorld(WorldServer world)
        {
            try
            {
                if (world != null && world.IsConnected)
                {
                    //Create walls
                    world.NewBrick(4, 0, 0, 10, 600);
                    world.NewBrick(4, 0, 0, 800, 10);
                    world.NewBrick(4, 790, 0, 800, 600);
                    world.NewBrick(4, 0, 590, 800, 600);
                    Random rnd;
                    // The seed comes from the current millisecond, so there are at most 1000
                    // distinct layouts.
                    rnd = new Random(DateTime.Now.Millisecond);
                    int x = 0;
                    int y = 0;
                    // The outer index is passed as the jewel type, giving 6 types with 5 jewels
                    // each, 30 jewels in total.
                    for (int i = 0; i < 6; i++)
                    {
                        for (int j = 0; j < 5; j++)
                        {
                            // Random.Next excludes its upper bound, so x falls in 70–739 and y in
                            // 70–539. This keeps every object clear of the 10-unit walls.
                            x = rnd.Next(70, 740);
                            y = rnd.Next(70, 540);
                            world.NewJewel(i, x, y);
                        }
                    }
                    // This loop places a single food item.
                    for (int i = 0; i < 1; i++)
                    {
                        x = rnd.Next(70, 740);
                        y = rnd.Next(70, 540);
                        world.NewFood(0, x, y);

                    }
                }
            }
            catch (WorldServerInvalidArgument e)
            {
                Console.Out.WriteLine(string.Format("[ERROR] Invalid Argument: {0}\n", e.Message));
                // Any failure while building the world is reported, and false tells the caller not
                // to continue.
                return false;
            }
            catch (WorldServerConnectionError e)
            {
                Console.Out.WriteLine(string.Format("[ERROR] Is is not possible to connect to server: {0}\n", e.Message));
                return false;
            }
            catch (Exception e)
            {
                Console.Out.WriteLine(string.Format("[ERROR] Unknown Error: {0}\n", e.Message));
                return false;
            }

            return true;
        }



        /// <summary>
        /// Sets the leaflet.
        /// </summary>
        /// <param name="oss">.Oss.</param>
        /// <param name="leaflet">.Leaflet.</param>
        public bool SetLeaflet(Creature oss, string leaflet = null)
        {

            int contGoals = 0;
            if (!string.IsNullOrWhiteSpace(leaflet))
            {
                string[] leafletTokens = leaflet.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < leafletTokens.Length; i++)
                {
                    // Only the six jewel colour names start a goal. The counts and any other
                    // tokens are skipped.
                    if (leafletTokens[i].Equals("Red") || leafletTokens[i].Equals("Blue") ||
                        leafletTokens[i].Equals("Green") || leafletTokens[i].Equals("Magenta") ||
                        leafletTokens[i].Equals("White") || leafletTokens[i].Equals("Yellow"))
                    {
                        var goal = new Goal();
                        goal.Color = leafletTokens[i];
                        // A leaflet lists each colour followed by its requested count, so the next
                        // token is parsed as the count. For example, "Red 2 Blue 1" yields two
                        // goals.
                        goal.NumRequest = Convert.ToInt32(leafletTokens[i + 1]);
                        GoalsList.Add(goal);
                    }
                }
            }
            Console.Out.WriteLine("\n The leaflet is: " + leaflet);
            
            return true;
        }

        public bool UpdateCreature( Creature oss, IList<Thing> objetos)
        {
            // The first entry of the state list is treated as the creature itself, and its fields
            // are copied into the agent's model.
            Creature cre = (Creature)objetos[0];
            oss.CategoryId = cre.CategoryId;
            oss.Fuel = cre.Fuel;
            oss.HasLeaflet = cre.HasLeaflet;
            oss.index = cre.index;
            oss.IsOccluded = cre.IsOccluded;

            // The leaflet list is assigned rather than merged. The goal counters below therefore
            // act on the leaflets the server just reported.
            oss.LeafletList = cre.LeafletList;

            oss.Material = cre.Material;
            oss.MotorSystem = cre.MotorSystem;
            oss.Name = cre.Name;
            oss.NumberOfLeaflets = cre.NumberOfLeaflets;

            oss.Pitch = cre.Pitch;

            oss.Reward = cre.Reward;
            oss.Size = cre.Size;
            oss.Speed = cre.Speed;

            //order attribute
            oss.Wheel = cre.Wheel;

            oss.X1 = cre.X1;
            oss.X2 = cre.X2;
            oss.Y1 = cre.Y1;
            oss.Y2 = cre.Y2;

            //Logic for complete a goal

            //itera la mochila, si en los goal not completed matches con knapsack
            //increment goal else continue;
            foreach (Thing bolsillo in oss.knapsack)
            {
                // Each knapsack item counts toward at most one goal: the first uncompleted goal of
                // its colour across all leaflets.
                bool matched = false;
                foreach (var leaflet in oss.LeafletList)
                {
                    foreach (var goal in leaflet.GoalsList)
                    {
                        if (!goal.completed && goal.Color.Trim().Equals(bolsillo.Material.Color.Trim()))
                        {
                            goal.NumStack++;
                            // A goal completes when its stack count reaches exactly the requested
                            // count.
                            if (goal.NumStack == goal.NumRequest)
                            {
                                goal.completed = true;
                            }
                            matched = true;
                            break;
                        }
                    }
                    if (matched)
                        break;
                }
            }


            //leer la lista de metas activas, null o clear
            oss.ActiveGoals.Clear();
            foreach (var leaflet in oss.LeafletList)
            {
                foreach (var goal in leaflet.GoalsList)
                {
                    if (!goal.completed)
                    {
                        oss.ActiveGoals.Add(goal.Color);
                    }
                }
            }
            // This is true only when no leaflet has an open goal. It is also true when there are
            // no leaflets at all.
            bool allGoalsCompleted = true;
            foreach (var leaflet in oss.LeafletList)
            {
                foreach (var goal in leaflet.GoalsList)
                {
                    if (!goal.completed)
                    {
                        allGoalsCompleted = false;
                        // This exits only the inner loop, but the flag stays false once set, so
                        // the result is unaffected.
                        break;
                    }
                }
            }

            return allGoalsCompleted;
        }
    }//end class

}//end namespace
