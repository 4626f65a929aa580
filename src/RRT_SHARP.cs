using System.Collections.Generic;

namespace DiplomkaSelberix
{
    class RRT_SHARP : BaseSearch
    {
        private Dictionary<Node, double> q;

        private readonly int numberOfSamples = 3000;
        public RRT_SHARP(Agent agent) : base(agent)
        {
            //Nejblizsi sousedi
            Constants.Density = 30;
            Constants.MaxNumberOfNeighbours = 3;
            q = new Dictionary<Node, double>();
        }
        public override void MainLoop()
        {
            // With ||, this loop runs past the sample limit for as long as SearchRunning stays
            // true.
            while (agent.NumberOfNodes < numberOfSamples || SearchRunning)
            { 
            Node xRand = GenerateNewNode();
            Extend(xRand);
            Replan(xRand);
            }
        }
        private void Replan(Node xRand)
        {
        }
        private void Extend(Node xRand)
        {
            var xClosest = tree.FindClosestNode(xRand);

            Node xNew = Steer(xRand, xClosest);
            if (MapManager.IsPointObstacle(xNew) || !MapManager.IsPathFree(xNew, xClosest, MapManager.staticObs))
            {
                return;
            }

            Initialize(xNew, xClosest);
            // The candidate parent's cost from the root is computed once and then used as the bar
            // each neighbour must beat.
            double distCandidateParentToTree = Tree.LenghtOfShortestPath(xClosest, agent.Root);
            IReadOnlyList<Node> nearNodes = tree.FindClosestNodes(xNew, 40);
            double pathToNew = distCandidateParentToTree + xNew.CostToParent;

            foreach (Node node in nearNodes)
            {
                if (!MapManager.IsPathFree(xNew, node, MapManager.staticObs)) continue;
                double d = Tree.Distance(node, xNew);
                var costNeighbour = Tree.LenghtOfShortestPath(node, agent.Root) + d;
                // pathToNew is never lowered when a parent is taken, so each later neighbour is
                // still compared with the first cost and the last one beating it wins, not the
                // cheapest.
                if (costNeighbour < pathToNew)
                {
                    xNew.CostToParent = d;
                    xNew.Parent = node;
                }

            }
            UpdateQueue(xNew);

        }
        private void UpdateQueue(Node xNew)
        {
        }
        private void Initialize(Node xNew, Node xClosest)
        {
            xNew.CostToParent = Tree.Distance(xNew, xClosest);
            xNew.Parent = xClosest;
        }
    }
}
