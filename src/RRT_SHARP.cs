/*
 * Grows an RRT# tree: each locked iteration steers one sample from its closest node, gives it the
 * cheapest reachable neighbour as parent, inserts it and queues it with a key of its tree cost
 * plus its straight-line distance to the goal. Replan then drains that queue in key order,
 * re-queueing the children of each node taken and rewiring neighbours through it when that lowers
 * their cost. The constructor writes the shared Constants.Density and MaxNumberOfNeighbours, which
 * RT_RRT also overwrites.
 */
using System.Collections.Generic;
using System.Linq;

namespace DiplomkaSelberix
{
    class RRT_SHARP : BaseSearch
    {
        /// <summary>
        /// Keyed by node, so a node sits in the queue at most once and a later UpdateQueue only
        /// replaces its key.
        /// </summary>
        private Dictionary<Node, double> q;

        private readonly int numberOfSamples = 3000;
        public RRT_SHARP(Agent agent) : base(agent)
        {
            //Nejblizsi sousedi
            Constants.Density = 30;
            // These are static values shared with the other planners, not settings of this
            // instance.
            Constants.MaxNumberOfNeighbours = 3;
            q = new Dictionary<Node, double>();
        }
        public override void MainLoop()
        {
            // Runs until the sample limit, or until the search is paused.
            while (agent.NumberOfNodes < numberOfSamples && SearchRunning)
            {
                lock (Constants.TreeLock)
                {
                    Node xRand = GenerateNewNode();
                    Extend(xRand);
                    // Replan empties q completely, so after a rejected sample q is already empty
                    // and Replan returns at once.
                    Replan(xRand);
                }
            }
        }
        /// <summary>
        /// Passes cost changes on through the tree, the node with the smallest key first: the
        /// children of a node whose cost fell are queued again, and its neighbours within 40 are
        /// rewired through it where that is cheaper.
        /// </summary>
        private void Replan(Node xRand)
        {
            // The node list is taken once, since Replan only changes parents and inserts nothing.
            var allNodes = tree.FindAllNodes();
            while (q.Count > 0)
            {
                // A linear scan for the smallest key; on a tie the entry enumerated first is kept.
                Node v = q.Aggregate((a, b) => b.Value < a.Value ? b : a).Key;
                q.Remove(v);
                double costV = Tree.LenghtOfShortestPath(v, agent.Root);
                foreach (Node u in allNodes)
                {
                    // Every child of v is re-queued, because their costs are reached through v.
                    if (u.Parent == v)
                        UpdateQueue(u);
                }
                foreach (Node u in tree.FindClosestNodes(v, Constants.MAX_EUC_DISTANCE))
                {
                    // v itself and its existing children are not candidates for rewiring through
                    // v.
                    if (u == v || u.Parent == v) continue;
                    double d = Tree.Distance(u, v);
                    // Example: costV 100 and d 20 give 120; a neighbour whose cost is 130 is
                    // rewired through v, one at 120 or less is left alone.
                    if (costV + d < Tree.LenghtOfShortestPath(u, agent.Root) && MapManager.IsPathFree(u, v, MapManager.staticObs))
                    {
                        AddParent(v, u, d);
                        // The rewired node is queued again so its own children are revisited.
                        UpdateQueue(u);
                    }
                }
            }
        }
        private void Extend(Node xRand)
        {
            var xClosest = tree.FindClosestNode(xRand);

            Node xNew = Steer(xRand, xClosest);
            // The sample is dropped with nothing inserted or queued if the steered point lies in
            // an obstacle or its segment to xClosest is blocked.
            if (MapManager.IsPointObstacle(xNew) || !MapManager.IsPathFree(xNew, xClosest, MapManager.staticObs))
            {
                return;
            }

            // xClosest is the default parent, which gives pathToNew its starting value.
            Initialize(xNew, xClosest);
            double distCandidateParentToTree = Tree.LenghtOfShortestPath(xClosest, agent.Root);
            IReadOnlyList<Node> nearNodes = tree.FindClosestNodes(xNew, Constants.MAX_EUC_DISTANCE);
            double pathToNew = distCandidateParentToTree + xNew.CostToParent;

            foreach (Node node in nearNodes)
            {
                // Neighbours behind an obstacle cannot become the parent.
                if (!MapManager.IsPathFree(xNew, node, MapManager.staticObs)) continue;
                double d = Tree.Distance(node, xNew);
                var costNeighbour = Tree.LenghtOfShortestPath(node, agent.Root) + d;
                // pathToNew drops with each parent taken, so the cheapest neighbour wins.
                if (costNeighbour < pathToNew)
                {
                    pathToNew = costNeighbour;
                    xNew.CostToParent = d;
                    xNew.Parent = node;
                }

            }
            tree.Insert(xNew);
            agent.NumberOfNodes = tree.Count;
            // Queuing the new node gives Replan its starting point for this iteration.
            UpdateQueue(xNew);

        }
        private void UpdateQueue(Node xNew)
        {
            // Example: a tree cost of 300 and a distance of 400 to the goal give a key of 700.
            q[xNew] = Tree.LenghtOfShortestPath(xNew, agent.Root) + Tree.Distance(xNew, agent.Goal);
        }
        private void Initialize(Node xNew, Node xClosest)
        {
            xNew.CostToParent = Tree.Distance(xNew, xClosest);
            xNew.Parent = xClosest;
        }
    }
}
