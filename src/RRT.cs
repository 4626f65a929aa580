namespace DiplomkaSelberix
{
    /// <summary>
    /// Basic planner: each accepted sample hangs off its nearest tree node, with no rewiring.
    /// Sampling stops once the agent holds 3000 nodes.
    /// </summary>
    class RRT : BaseSearch
    {
        private readonly int numberOfSamples = 3000;
        public RRT(Agent agent) : base(agent)
        {

        }
        public override void MainLoop()
        {
            while (agent.NumberOfNodes < numberOfSamples)
            {
                // While the search is paused the loop keeps spinning without sampling, so it only
                // ends once the node count reaches the limit.
                if (SearchRunning)
                { 
                lock (Constants.TreeLock)
                {
                    // The shared lock is held for one whole sample-and-insert step, so the tree is
                    // never read half-updated.
                    Node xRand = GenerateNewNode();
                    var xClosest = tree.FindClosestNode(xRand);
                    //xNew
                    Node xNew = Steer(xRand, xClosest);
                    //Je NEW v OBS --> Samplu znova
                    if (MapManager.IsPointObstacle(xNew)) continue;
                    //Existuje cesta z xClosest do xNew --> Pokud ne, samplu znova
                    if (!MapManager.IsPathFree(xNew, xClosest, MapManager.staticObs)) continue;
                    //parent the NEW to the closest
                    xNew.Parent = xClosest;
                    //Update the cost
                    xNew.CostToParent = Tree.Distance(xNew, xClosest);
                    //Vloz new do stromu
                    tree.Insert(xNew);
                    agent.NumberOfNodes = tree.Count;
                }
                }

            }
        }
    }
}
