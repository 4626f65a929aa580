/*
 * Runs RRT_SHARP to completion and checks that no node could be reached more cheaply through a
 * nearby neighbour connected by a free segment, within a tolerance of 1e-6. Also checks that a
 * paused planner returns from MainLoop with only its root.
 */
using System.Drawing;
using System.Linq;
using DiplomkaSelberix;
using Xunit;

namespace DiplomkaSelberix.Tests
{
    public class RrtSharpTests
    {
        [Fact]
        public void RrtSharpEndsAt3000NodesWithNoNodeCheaperThroughANeighbour()
        {
            var agent = new Agent(new Point(200, 400), new Point(320, 460), 10);
            var planner = new RRT_SHARP(agent);
            PlannerTests.RunToEnd(planner);
            var nodes = planner.ReturnAllNodes();
            Assert.Equal(3000, nodes.Count);
            PlannerTests.AssertEdgesWallFree(nodes);
            // Each cost is computed once, so the pairwise loop below does not recompute it.
            var cost = nodes.Select(n => Tree.LenghtOfShortestPath(n, agent.Root)).ToArray();
            for (int u = 0; u < nodes.Count; u++)
                for (int v = 0; v < nodes.Count; v++)
                {
                    Node nu = nodes[u], nv = nodes[v];
                    // The 40-unit box test filters out distant pairs cheaply before the wall
                    // check.
                    if (u != v && System.Math.Abs(nu.X - nv.X) <= 40 && System.Math.Abs(nu.Y - nv.Y) <= 40
                        && MapManager.IsPathFree(nu, nv, MapManager.staticObs))
                        Assert.True(cost[u] <= cost[v] + Tree.Distance(nu, nv) + 1e-6, $"({nu.X}, {nu.Y}) is cheaper through ({nv.X}, {nv.Y})");
                }
        }

        [Fact]
        public void PausedRrtSharpReturnsFromMainLoop()
        {
            // SearchRunning is false before MainLoop starts, so no node is added beyond the root.
            var planner = new RRT_SHARP(new Agent(new Point(200, 400), new Point(320, 460), 10)) { SearchRunning = false };
            PlannerTests.RunToEnd(planner);
            Assert.Single(planner.ReturnAllNodes());
        }
    }
}
