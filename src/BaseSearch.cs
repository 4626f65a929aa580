/*
 * Shared core of the sampling planners, with MainLoop left to derived classes. It keeps one
 * spatial tree rooted at the agent's start and samples random points in the window. Steer clips a
 * sample toward an existing node, and ConectAlongMinPath picks the cheaper parent. UpdateAgentRoot
 * runs under TreeLock and calls PlanAgentMove to find the cheapest branch near the goal that
 * clears the dynamic obstacles. It then moves the agent one node along that branch and re-roots
 * the tree there, so path costs measured to agent.Root keep ending at the agent.
 */
using System;
using System.Collections.Generic;

namespace DiplomkaSelberix
{
    abstract class BaseSearch
    {
        protected Agent agent;
        protected Tree tree;
        protected Random rand;
        public bool SearchRunning { get; set; }

        public abstract void MainLoop();

        public BaseSearch(Agent agent)
        {
            this.agent = agent;
            this.rand = new Random();
            this.tree = new Tree(agent.Root);
            this.agent.NumberOfNodes = tree.Count;
            this.SearchRunning = true;
        }

        /// <summary>
        /// Random.Next(n) returns 0..n-1, so x falls in 0..1099 and y in 0..749.
        /// </summary>
        protected Node GenerateNewNode()
        {
            return new Node(rand.Next(Constants.WIDTH_OF_WINDOW), rand.Next(Constants.HEIGHT_OF_WINDOW));
        }

        protected Node Steer(Node xRand, Node xClosest)
        {
            // Beyond MAX_EUC_DISTANCE the point is pulled back to that distance along the segment.
            // At a distance of 100 the ratio is 0.4, so from (0,0) toward (100,0) it gives (40,0).
            // Nearer samples are returned as the same object.
            if (Tree.Distance(xClosest, xRand) > Constants.MAX_EUC_DISTANCE)
            {
                var ratio = (Constants.MAX_EUC_DISTANCE / Tree.Distance(xClosest, xRand));
                return new Node((1 - ratio) * xClosest.X + ratio * xRand.X, (1 - ratio) * xClosest.Y + ratio * xRand.Y);
            }
            else
            {
                return xRand;
            }
        }

        public void UpdateAgentRoot()
        {
            lock (Constants.TreeLock)
            {
                this.agent.NextStep = PlanAgentMove();
                if (this.agent.NextStep != null)
                {
                    // Children of the old root inside the box of half-width MAX_EUC_DISTANCE + 1
                    // (41) are hung straight under the next step with a fresh edge cost. Any other
                    // child still reaches the new root through the old root, which is attached
                    // below.
                    foreach (var node in tree.FindClosestNodes(agent.Root, Constants.MAX_EUC_DISTANCE + 1))
                    {
                        if (node.Parent != null && node.Parent.Equals(agent.Root))
                        {
                            node.CostToParent = Tree.Distance(this.agent.NextStep, node);
                            node.Parent = this.agent.NextStep;
                        }
                    }
                    // Added before Root is replaced, because the move length needs the old root.
                    this.agent.RealCostOFPath += Tree.Distance(this.agent.NextStep, agent.Root);
                    this.agent.Root.Parent = this.agent.NextStep;
                    this.agent.Root.CostToParent = Tree.Distance(this.agent.NextStep, agent.Root);
                    this.agent.Root = this.agent.NextStep;
                    // NextStep was a child of the old root, and the old root now points to it, so
                    // clearing this link breaks that two-node loop.
                    this.agent.NextStep.Parent = null;

                }
                this.agent.IsInGoal = this.agent.Root.Equals(this.agent.Goal);
            }

        }

        /// <summary>
        /// Takes tree nodes in a square box around the goal, starting at half-width
        /// RADIUS_OF_GOAL_REGION (20) and doubling to 40, 80 and so on while no usable node turns
        /// up. A candidate's cost is its tree cost to the root plus its straight distance to the
        /// goal. The cheapest candidate whose branch clears the dynamic obstacles wins. Returns the
        /// branch node next to the root, or Goal when the root lies in the first box. Returns null
        /// when the first box is empty.
        /// </summary>
        internal Node PlanAgentMove()
        {
            var root = this.agent.Root;
            var goal = this.agent.Goal;
            var area = Constants.RADIUS_OF_GOAL_REGION;
            double estimCost;
            List<Node> shortPath;
            Node nextStep;
            while (true)
            {
                var search = tree.FindClosestNodes(goal, area);
                if (search.Count == 0)
                {
                    nextStep = null;
                    break;
                }
                estimCost = Double.MaxValue;
                shortPath = null;
                foreach (var node in search)
                {
                    var cost = Tree.LenghtOfShortestPath(node, root) + Tree.Distance(node, goal);
                    if (node.Equals(root))
                    {
                        // A widened region only looks for other free paths; the root is skipped.
                        if (area == Constants.RADIUS_OF_GOAL_REGION)
                            return this.agent.Goal;
                    }
                    else if (cost < estimCost && MapManager.IsPathFreeForMove(node, root))
                    {
                        shortPath = Tree.GetPath(node, root);
                        estimCost = cost;
                    }
                }
                if (shortPath != null)
                {
                    this.agent.EstimatedCostOFPath = estimCost;
                    this.agent.Path = shortPath;
                    // GetPath lists nodes from the candidate toward the root, leaving out the
                    // root, so the last entry is the root's child, which is the first move.
                    nextStep = shortPath[shortPath.Count - 1];
                    break;
                }
                else
                {
                    // Reached when every candidate was the root or blocked. A wider box holds at
                    // least the nodes of the narrower one.
                    area *= 2;
                }
            }

            return nextStep;
        }

        /// <summary>
        /// FindAllNodes takes TreeLock itself.
        /// </summary>
        internal virtual IReadOnlyList<Node> ReturnAllNodes()
        {
            return this.tree.FindAllNodes();
        }

        /// <summary>
        /// Picks newNode's parent, with treeNode as the fallback. A near node other than the root
        /// replaces it when its tree cost to the root plus its straight distance is lower, its edge
        /// is shorter than 50, and that segment clears the static obstacles.
        /// </summary>
        protected Node ConectAlongMinPath(Node treeNode, Node newNode, IReadOnlyList<Node> nearNodes)
        {
            Node minNode = treeNode;
            double minSum = Tree.LenghtOfShortestPath(treeNode, agent.Root) + Tree.Distance(treeNode, newNode);

            foreach (var node in nearNodes)
            {
                if (agent.Root.Equals(node))
                {
                    continue;
                }
                var distance = Tree.Distance(node, newNode);
                var sum = Tree.LenghtOfShortestPath(node, agent.Root) + distance;

                if (sum < minSum && distance < 50 && MapManager.IsPathFree(node, newNode, MapManager.staticObs))
                {
                    minSum = sum;
                    minNode = node;
                }
            }
            return minNode;
        }

        /// <summary>
        /// Sets only the link and its edge cost; CostToRoot is left unchanged.
        /// </summary>
        protected void AddParent(Node parent, Node child, double costToParent)
        {
            child.Parent = parent;
            child.CostToParent = costToParent;
        }
    }
}
