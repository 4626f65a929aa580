/*
 * Movement state for one dynamic obstacle that shuttles between Root and Goal.
 * MapManager.UpdateObstacles moves ActPoint one step per call and flips Forward at the end of each
 * leg.
 */
using System;
using System.Drawing;

namespace DiplomkaSelberix
{
    class Obstacle
    {
        public Point Goal { get; set; }
        public Point Root { get; set; }
        public Point ActPoint { get; set; }
        public int StepsPerLeg { get; }
        public bool Forward { get; set; }
        public int Iteration { get; set; }
        public int Scale { get; }

        public Obstacle(Point root, Point goal, int velocity, int scale)
        {
            this.Root = root;
            this.Goal = goal;
            this.ActPoint = root;
            // The leg's length over the velocity: a length of 200 with velocity 10 gives 20 steps.
            // Integer division truncates.
            this.StepsPerLeg = ((int)Math.Sqrt(Math.Pow(root.X - goal.X, 2) + Math.Pow(root.Y - goal.Y, 2))) / velocity;
            this.Forward = true;
            // Starting at 1, the forward leg makes StepsPerLeg moves before the check flips
            // direction.
            this.Iteration = 1;
            this.Scale = scale;
        }
    }
}
