/*
 * Holds one agent's planning state: its start node and goal node, the branch and next step the
 * search picks, and the estimated and travelled path costs. IsInGoal is true from the start when
 * the start and goal nodes are equal.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DiplomkaSelberix
{
    class Agent
    {
        private const int RADIUS_OF_SENSORS = 20;
        public int Velocity { get; }
        public bool IsInGoal { get; set; }

        public Node Root { get; set; }
        public Node Goal { get; set; }
        public int NumberOfNodes { get; set; }
        public Node NextStep { get; set; }
        public List<Node> Path { get; set; }
        public double EstimatedCostOFPath { get; set; }
        public double RealCostOFPath { get; set; }

        public Agent(Point root, Point goal, int velocity)
        {
            this.Root = new Node(root.X, root.Y);
            this.Goal = new Node(goal.X, goal.Y);
            this.IsInGoal = this.Root.Equals(this.Goal);
            Velocity = velocity;
            // Stays at MaxValue until PlanAgentMove finds a usable branch and overwrites it.
            this.EstimatedCostOFPath = double.MaxValue;
            this.RealCostOFPath = 0;
        }
    }
}
