using System;

namespace DiplomkaSelberix
{
    /// <summary>
    /// Static coordinates range over 0..WIDTH_OF_WINDOW and 0..HEIGHT_OF_WINDOW. TreeLock is the
    /// shared lock between tree reads and agent root moves.
    /// </summary>
    static class Constants
    {
        public const int HEIGHT_OF_WINDOW = 750;
        public const int WIDTH_OF_WINDOW = 1100;
        public static int MaxNumberOfNeighbours { get; set; }
        public static int Density { get; set; }
        public const int NEAREST_NEIGHBOR = 1;
        public const int RADIUS_OF_GOAL_REGION = 20;
        public const int MAX_EUC_DISTANCE = 40;
        public const double ALPHA = 0.4;
        public const double BETHA = 0.6;
        public const int TIMESPAN_FOR_REWIRE = 150;
        public const int TIMESPAN_FOR_ADD = 500;
        public static readonly Object TreeLock = new Object();
    }
}
