using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WorldServerLibrary.Model;

namespace WorldServerAgent
{
    /// <summary>
    /// Asks for what the creature senses: the creature first, then each thing that it sees.
    /// </summary>
    public delegate IList<Thing> InputVisualSensorialInformationEventHandler();

    /// <summary>
    /// Carries out the action that the agent chose.
    /// </summary>
    public delegate void OutputActionChunkEventHandler(ClarionAgentActionType externalAction);

    /// <summary>
    /// The actions that the agent can choose.
    /// </summary>
    public enum ClarionAgentActionType
    { GoToWheel, OrientToEast, GoToStationary, GotoToFood, SackIt }

    /// <summary>
    /// The creature's mind: on a thread of its own it senses, chooses one action and has it
    /// carried out, cycle after cycle, until it is aborted or gets no state to sense.
    /// </summary>
    public class ClarionAgent
    {
        public event InputVisualSensorialInformationEventHandler OnNewVisualSensorialInformation;
        public event OutputActionChunkEventHandler OnNewExternalActionSelected;

        public Creature Oss = new Creature();
        /// <summary>
        /// The x and y of the target of GoToStationary.
        /// </summary>
        public double[] param = new double[2];
        /// <summary>
        /// The x and y of the food to go to, and its distance from the creature.
        /// </summary>
        public double[] param_food = new double[3];
        public string foodName;
        public Thing SackItItem;

        Thread thread;
        volatile bool aborted;

        /// <summary>
        /// Starts the cycle on a foreground thread, so that the program lasts until the cycle ends.
        /// </summary>
        public void Run()
        {
            thread = new Thread(Cycle);
            thread.Start();
        }

        /// <summary>
        /// Ends the cycle; with wait, returns only once its thread has ended.
        /// </summary>
        public void Abort(bool wait)
        {
            aborted = true;
            if (wait)
                thread.Join();
        }

        void Cycle()
        {
            while (true)
            {
                IList<Thing> state = OnNewVisualSensorialInformation();
                if (aborted || state == null)
                    return;
                OnNewExternalActionSelected(ChooseAction(state.Skip(1).ToList()));
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Chooses by the first rule that holds: sack a wanted jewel within reach, go to food when
        /// fuel is low, go to the nearest wanted jewel, move on when nothing seen is wanted, and
        /// turn on the spot to look when nothing is seen.
        /// </summary>
        internal ClarionAgentActionType ChooseAction(IList<Thing> seen)
        {
            Thing jewel = seen.Where(t => t.CategoryId == Thing.CategoryJewel && Oss.ActiveGoals.Contains(t.Material.Color))
                .OrderBy(Distance).FirstOrDefault();
            Thing food = seen.Where(t => t.CategoryId == Thing.CategoryFood).OrderBy(Distance).FirstOrDefault();
            if (jewel != null && Distance(jewel) <= 25)
            {
                SackItItem = jewel;
                return ClarionAgentActionType.SackIt;
            }
            if (food != null && Oss.Fuel < 400)
            {
                param_food = new double[] { food.X1, food.Y1, Distance(food) };
                foodName = food.Name;
                return ClarionAgentActionType.GotoToFood;
            }
            if (jewel != null)
            {
                param = new double[] { jewel.X1, jewel.Y1 };
                return ClarionAgentActionType.GoToStationary;
            }
            return seen.Count > 0 ? ClarionAgentActionType.OrientToEast : ClarionAgentActionType.GoToWheel;
        }

        double Distance(Thing thing)
        {
            return Math.Sqrt(Math.Pow(thing.X1 - Oss.X1, 2) + Math.Pow(thing.Y1 - Oss.Y1, 2));
        }
    }
}
