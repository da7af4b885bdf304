using System.Collections.Generic;

namespace WorldServerLibrary.Model
{
    /// <summary>
    /// A thing of the world: a creature, a brick, a piece of food or a jewel.
    /// </summary>
    public class Thing
    {
        public const int CategoryCreature = 0;
        public const int CategoryBrick = 1;
        public const int CategoryFood = 2;
        public const int CategoryJewel = 3;

        public string Name;
        public int CategoryId;
        public int IsOccluded;
        public Material Material;
        /// <summary>
        /// The heading, in degrees.
        /// </summary>
        public double Pitch;
        public double X1;
        public double Y1;
        public double X2;
        public double Y2;
    }

    /// <summary>
    /// The material of a thing; for jewels, Color is one of Red, Green, Blue, Yellow, Magenta, White.
    /// </summary>
    public class Material
    {
        public string Color;
    }

    /// <summary>
    /// A creature, with its leaflets, the jewels it has sacked and the colours it still looks for.
    /// </summary>
    public class Creature : Thing
    {
        public double Fuel;
        public bool HasLeaflet;
        public int index;
        public List<Leaflet> LeafletList = new List<Leaflet>();
        public int MotorSystem;
        public int NumberOfLeaflets;
        public double Reward;
        public double Size;
        public double Speed;
        public double Wheel;
        public string LongName;
        public List<Thing> knapsack = new List<Thing>();
        public List<string> ActiveGoals = new List<string>();
    }

    /// <summary>
    /// A leaflet: the jewels that a creature is asked to collect.
    /// </summary>
    public class Leaflet
    {
        public List<Goal> GoalsList;
    }

    /// <summary>
    /// One colour of a leaflet, the count asked for and the count collected.
    /// </summary>
    public class Goal
    {
        public string Color;
        public int NumRequest;
        public int NumStack;
        public bool completed;
    }
}
