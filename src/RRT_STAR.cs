/*
 * Grows an RRT* tree while the run flag is set. Each locked step steers a sample from its closest
 * node, lets the base class choose a parent among nodes within 80 of it, checks the segment to
 * that parent against the static obstacles, inserts the node and then rewires the nodes near it.
 * Once numberOfSamples nodes exist, nothing more is added, but the loop keeps going until
 * SearchRunning is cleared.
 */
using System.Collections.Generic;

namespace DiplomkaSelberix
{
    class RRT_STAR : BaseSearch
    {
        private readonly int numberOfSamples = 5000;
        public RRT_STAR(Agent agent) : base(agent)
        {
        }
        public override void MainLoop()   
        
        {
            while (SearchRunning)
            {
                // The sample cap is checked before the lock is taken.
                if (agent.NumberOfNodes < numberOfSamples)
                {
                    lock (Constants.TreeLock)
                    {
                        Node xRand = GenerateNewNode();
                        var xClosest = tree.FindClosestNode(xRand);
                        //xNew
                        Node xNew = Steer(xRand, xClosest);
                        //Je NEW v OBS --> Samplu znova
                        if (MapManager.IsPointObstacle(xNew)) continue;
                        // The parent is chosen before the collision check, so the check that
                        // follows tests the segment to the chosen parent, not to xClosest; a
                        // rejected xNew is left out of the tree.
                        ConectAlongMinPath(xNew, xClosest);
                        //Existuje cesta z xClosest do xNew --> Pokud ne, samplu znova
                        if (!MapManager.IsPathFree(xNew, xNew.Parent, MapManager.staticObs)) continue;
                        //Vloz new do stromu
                        tree.Insert(xNew);
                        agent.NumberOfNodes = tree.Count;
                        // Rewiring after the insert lets the nodes near xNew consider it as a
                        // parent.
                        RewireTree(xNew);
                    }
                }

            }
        }
        private void RewireTree(Node xNew)
        {
            // MainLoop already holds this lock on the same thread, and C# lock is re-entrant, so
            // this does not block.
            lock (Constants.TreeLock)
            {
                var nearNodes = tree.FindClosestNodes(xNew, 20);
                foreach (var nearNode in nearNodes)
                {
                    double currentCost = Tree.LenghtOfShortestPath(nearNode, agent.Root);
                    Node bestNode = null;
                    double costBetween = 0;
                    var nodesInDistance = tree.FindClosestNodes(nearNode, 20);
                    foreach (var nodeCandidate in nodesInDistance)
                    {
                        var costBetweenNodes = Tree.Distance(nearNode, nodeCandidate);
                        // Zero distance skips the node itself and any node at the same point.
                        if (costBetweenNodes == 0) continue;
                        var costTree = Tree.LenghtOfShortestPath(nodeCandidate, agent.Root) + costBetweenNodes;

                        if (costTree < currentCost)
                        {
                            // Only candidates closer than 50 whose segment is clear of static
                            // obstacles count.
                            if (costBetweenNodes < 50 && MapManager.IsPathFree(nearNode, nodeCandidate, MapManager.staticObs))
                            {
                                // currentCost drops with each candidate taken, so the cheapest
                                // one wins.
                                currentCost = costTree;
                                bestNode = nodeCandidate;
                                costBetween = costBetweenNodes;
                            }
                        }
                    }
                    // The parent is changed only after every candidate has been scanned, using the
                    // edge cost of the winner.
                    if (bestNode != null)
                    {
                        nearNode.Parent = bestNode;
                        nearNode.CostToParent = costBetween;
                    }
                }
            }

        }
        private void ConectAlongMinPath(Node xNew, Node xClosest)
        {
            // The base overload gets xClosest and the nodes found within 80 of xNew; xNew is then
            // linked to the node it returns, with an edge equal to their straight-line distance.
            IReadOnlyList<Node> nearNodes = tree.FindClosestNodes(xNew, 80);
            Node bestNode = ConectAlongMinPath(xClosest, xNew, nearNodes);
            AddParent(bestNode, xNew, Tree.Distance(bestNode, xNew));
        }

    }
}
