/*
 * Runs RT-RRT* until the agent reaches the goal or the run is paused. Each locked iteration
 * samples a point, uniformly or biased toward the root-to-goal box, steers it from the closest
 * node and adds it only when the area around it is sparse; otherwise it queues the closest node
 * for rewiring. RewireRandomNode then works through that stack within a time budget, and
 * RewireFromTreeRoot does a budgeted breadth-first rewiring pass from the agent's root.
 * GenerateNewNode writes the shared Density and MaxNumberOfNeighbours that ExpandRewire reads in
 * the same call, so the sample must be drawn before the density check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DiplomkaSelberix
{
    class RT_RRT : BaseSearch
    {
        //Dynamicky build graf
        private Stack<Node> Qr;
        public RT_RRT(Agent agent) : base(agent)
        {
            Qr = new Stack<Node>();
        }
        public override void MainLoop()
        {
            while (!agent.IsInGoal && SearchRunning)
            {
                lock (Constants.TreeLock)
                {
                    Node node = ExpandRewire();
                    // ExpandRewire returns null when the point is in an obstacle or the area is
                    // too dense; a node without a parent is not inserted either.
                    if (node != null && node.Parent != null)
                    {
                        tree.Insert(node);
                        agent.NumberOfNodes = tree.Count;
                    }
                    // Root rewiring runs on every iteration, even when nothing was added.
                    RewireFromTreeRoot();
                }
            }
        }


        private Node ExpandRewire()
        {

            Node xnew = GenerateNewNode(rand.NextDouble());
            Node xmin = tree.FindClosestNode(xnew);

            Node xTarg = Steer(xnew, xmin);

            //Je xTarg v OBS?
            if (MapManager.IsPointObstacle(xTarg)) return null;

            //Existuje kolizn? cesta z xmin do xTarg
            if (MapManager.IsPathFree(xmin, xTarg, MapManager.staticObs))
            {
                IReadOnlyList<Node> neighbors = tree.FindClosestNodes(xTarg, Constants.Density);
                // Example: in the uniform branch, with Density 30 and a maximum of 2, a point that
                // has three nodes within 30 is too dense and is not added.
                if (neighbors != null && neighbors.Count <= Constants.MaxNumberOfNeighbours)
                {
                    AddNodeToTheTree(xmin, xTarg, neighbors);
                    Qr.Push(xTarg);
                }
                else if (xmin.Parent != null)
                {
                    Qr.Push(xmin);
                    // In a dense area no node is added; xmin is queued for rewiring instead if it
                    // has a parent.
                    xTarg = null;
                }
            }

            // Runs whenever the steered point is outside obstacles, whether or not a node was
            // added.
            RewireRandomNode();
            return xTarg;
        }
        protected void RewireFromTreeRoot()
        {
            Queue<Node> Qleaf = new Queue<Node>();
            // Rewiring spreads breadth-first outward from the agent's root.
            Qleaf.Enqueue(agent.Root);
            //Set expandTime to be the maxTime for extending and rewiring this tree
            DateTime endRewiring = DateTime.Now.Add(new TimeSpan(Constants.TIMESPAN_FOR_REWIRE)); //tiks before thread break
            // Nodes not reached before the deadline are dropped; the next iteration starts again
            // from the root.
            while (Qleaf.Count > 0 && DateTime.Now <= endRewiring)
            {
                Node xQu = Qleaf.Dequeue();
                var nearNodes = tree.FindClosestNodes(xQu, 50);
                foreach (var node in nearNodes)
                {
                    var dist = Tree.Distance(xQu, node);
                    if (dist == 0) continue;
                    var costNeighbour = Tree.LenghtOfShortestPath(node, agent.Root);
                    var costRaw = Tree.LenghtOfShortestPath(xQu, agent.Root) + dist; //updated costFunction with distance
                    // A neighbour is re-parented to xQu only if the new cost is strictly lower,
                    // the segment is clear and the edge is shorter than MAX_EUC_DISTANCE.
                    if (costRaw < costNeighbour && MapManager.IsPathFree(xQu, node, MapManager.staticObs) && dist < Constants.MAX_EUC_DISTANCE)
                    {
                        node.Parent = xQu;
                        node.CostToParent = dist;
                    }
                    // Contains only blocks nodes still waiting in the queue, so a node already
                    // dequeued can be queued again; the deadline bounds the loop.
                    if (!Qleaf.Contains(node))
                        Qleaf.Enqueue(node);
                }
            }
        }
        private void AddNodeToTheTree(Node treeNode, Node newNode, IReadOnlyList<Node> nearNodes)
        {
            Node bestNode = ConectAlongMinPath(treeNode, newNode, nearNodes);
            AddParent(bestNode, newNode, Tree.Distance(bestNode, newNode));
        }
        private void RewireRandomNode()
        {
            //Set expandTime to be the maxTime for extending and rewiring this tree
            DateTime endRewiring = DateTime.Now.Add(new TimeSpan(Constants.TIMESPAN_FOR_REWIRE)); //tiks before thread break
            // Pops nodes until the stack is empty or the time budget runs out.
            while (Qr.Count > 0 && DateTime.Now <= endRewiring)
            {
                Node treeNode = Qr.Pop();
                var costWitoutRewire = Tree.LenghtOfShortestPath(treeNode, agent.Root);

                Node bestNode = null;
                double cost = 0;
                var nodesInDistance = tree.FindClosestNodes(treeNode, Constants.MAX_EUC_DISTANCE);
                foreach (var nodeCandidate in nodesInDistance)
                {
                    var costBetweenNodes = Tree.Distance(nodeCandidate, treeNode);
                    if (costBetweenNodes > Constants.MAX_EUC_DISTANCE) continue;
                    var costTree = Tree.LenghtOfShortestPath(nodeCandidate, agent.Root) + costBetweenNodes;

                    // Strictly cheaper only, and the segment to the candidate must be clear; each
                    // win lowers the bar, so the cheapest candidate wins.
                    if (costWitoutRewire > costTree && MapManager.IsPathFree(treeNode, nodeCandidate, MapManager.staticObs))
                    {
                        costWitoutRewire = costTree;
                        bestNode = nodeCandidate;
                        cost = costBetweenNodes;
                    }
                }
                if (bestNode != null) AddParent(bestNode, treeNode, cost);
                Qr.Append(treeNode);
            }
        }
        private Node GenerateNewNode(double pr)
        {
            Node node;
            // 40% of samples, and every sample while the agent has no next step or stands at the
            // goal's X (the root-to-goal box has no width then), are drawn uniformly across the
            // 1100 x 750 area with few allowed neighbours. The rest are biased toward the
            // root-to-goal box.
            if (pr < 0.4 || agent.NextStep == null || (int)agent.Root.X == (int)agent.Goal.X)
            {
                Constants.Density = 30;
                // In the uniform branch a point may have at most 2 neighbours within 30 before it
                // counts as too dense.
                Constants.MaxNumberOfNeighbours = 2;
                node = new Node(rand.Next(Constants.WIDTH_OF_WINDOW), rand.Next(Constants.HEIGHT_OF_WINDOW));
            }
            else
            {
                Constants.Density = 30;
                // Biased samples accept up to 12 neighbours within 30.
                Constants.MaxNumberOfNeighbours = 12;
                Node xroot = agent.Root;
                Node xgoal = agent.Goal;
                // The four values are the integer corners of the box spanned by the root and the
                // goal.
                int small_X_cor = (int)xroot.X > (int)xgoal.X ? (int)xgoal.X : (int)xroot.X;
                int big_X_cor = (int)xroot.X > (int)xgoal.X ? (int)xroot.X : (int)xgoal.X;
                int small_Y_cor = (int)xroot.Y > (int)xgoal.Y ? (int)xgoal.Y : (int)xroot.Y;
                int big_Y_cor = (int)xroot.Y > (int)xgoal.Y ? (int)xroot.Y : (int)xgoal.Y;
                // Random.Next's upper bound is exclusive.
                double node_X_cor = rand.Next(small_X_cor, big_X_cor);
                // Example: root (30,700) and goal (1000,50) give a box 970 wide and 650 high; x =
                // 515 gives y = 700 - 485*650/970 = 375.
                double node_Y_cor = xroot.Y - ((node_X_cor - xroot.X) * (big_Y_cor - small_Y_cor) / (big_X_cor - small_X_cor));
                // The offset from that point is 0 to 149 px.
                double radius = rand.Next(150);
                // The offset runs at the angle whose tangent is the root-to-goal box's height over
                // its width.
                double tan = (double)(big_Y_cor - small_Y_cor) / (big_X_cor - small_X_cor);
                double dx = Math.Cos(Math.Atan(tan)) * radius;
                // Continuing the example: 650/970 is about 0.67, an angle of about 33.8°, so a
                // radius of 100 gives dx ≈ 83 and dy ≈ 56.
                double dy = Math.Sin(Math.Atan(tan)) * radius;
                // The offset is added or subtracted with equal chance, so samples fall on both
                // sides of the point.
                if (rand.NextDouble() < 0.5)
                    node = new Node(node_X_cor + dx, node_Y_cor + dy);
                else
                    node = new Node(node_X_cor - dx, node_Y_cor - dy);
            }
            return node;
        }
    }
}
