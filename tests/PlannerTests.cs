/*
 * Tests drive the planners the way the window does, by running MainLoop on a background thread and
 * stepping the agent with UpdateAgentRoot and PlanAgentMove. StartMainLoop and RunToEnd run a
 * search and then fail on a hang or a thrown exception. PlannedSamples feeds a planner fixed
 * samples. PlannedTree builds small trees by hand. The tests check the final node count, wall-free
 * edges, how the root moves and re-roots the tree, the moves chosen when the agent is blocked or
 * already at its goal, and the back-and-forth motion of the shared moving obstacles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using DiplomkaSelberix;
using Xunit;

// The planners share static state (Constants.Density, Constants.MaxNumberOfNeighbours, the moving obstacles).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DiplomkaSelberix.Tests
{
    public class PlannerTests
    {
        /// <summary>
        /// Runs MainLoop on a background thread, as the window does; the returned action waits for
        /// it to end and fails on what it threw.
        /// </summary>
        internal static Action StartMainLoop(BaseSearch planner)
        {
            // The closure writes this on the worker thread, and it is read only after Join, which
            // makes the write visible to the test thread.
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { planner.MainLoop(); }
                catch (Exception e) { error = e; }
            }) { IsBackground = true };
            thread.Start();
            return () =>
            {
                // A bounded Join turns a planner that never stops into a failed test. IsBackground
                // keeps a stuck thread from holding the test process open.
                Assert.True(thread.Join(TimeSpan.FromMinutes(2)), "MainLoop did not end");
                Assert.Null(error);
            };
        }

        /// <summary>
        /// Gives the planned samples in turn, and throws once they are used up.
        /// </summary>
        internal class PlannedSamples : Random
        {
            private readonly Queue<double> values;

            public PlannedSamples(double[] values)
            {
                this.values = new Queue<double>(values);
            }

            /// <summary>
            /// The bounds are ignored, and the planned double is truncated toward zero, so tests
            /// must plan values already in the range the planner asks for. An empty queue makes
            /// Dequeue throw InvalidOperationException, which stops MainLoop at a known point.
            /// </summary>
            public override int Next(int maxValue) => (int)values.Dequeue();

            public override int Next(int minValue, int maxValue) => (int)values.Dequeue();

            /// <summary>
            /// Probabilities such as a 0.9 bias draw are passed through unchanged.
            /// </summary>
            public override double NextDouble() => values.Dequeue();
        }

        internal static void RunToEnd(BaseSearch planner) => StartMainLoop(planner)();

        internal static void AssertEdgesWallFree(IEnumerable<Node> nodes)
        {
            // The root has no parent and so no edge to check. Only static obstacles are tested,
            // because moving ones change over time.
            Assert.All(nodes.Where(n => n.Parent != null), n => Assert.True(MapManager.IsPathFree(n, n.Parent, MapManager.staticObs)));
        }

        [Fact]
        public void RrtEndsAt3000NodesWithWallFreeEdges()
        {
            var agent = new Agent(new Point(200, 400), new Point(320, 460), 10);
            var planner = new RRT(agent);
            RunToEnd(planner);
            Assert.Equal(3000, agent.NumberOfNodes);
            Assert.Equal(3000, planner.ReturnAllNodes().Count);
            AssertEdgesWallFree(planner.ReturnAllNodes());
        }

        [Fact]
        public void SteppingWalksTheRootAlongTreeEdgesIntoTheGoal()
        {
            var agent = new Agent(new Point(200, 400), new Point(320, 460), 10);
            var planner = new RRT(agent);
            RunToEnd(planner);
            var nodes = planner.ReturnAllNodes();
            // The loop is capped at 100 steps so that a root that never reaches the goal fails the
            // test instead of looping forever.
            for (int step = 0; step < 100 && !agent.IsInGoal; step++)
            {
                var oldRoot = agent.Root;
                // The children are captured before stepping, because UpdateAgentRoot re-parents
                // the old root.
                var children = nodes.Where(n => n.Parent == oldRoot).ToList();
                planner.UpdateAgentRoot();
                if (agent.Root != agent.Goal)
                {
                    Assert.Contains(agent.Root, children);
                    Assert.Same(agent.Path.Last(), agent.Root);
                }
                else
                    Assert.True(Tree.Distance(oldRoot, agent.Goal) < 2 * Constants.RADIUS_OF_GOAL_REGION);
                // The edge is reversed: the old root now hangs off the new one, so the tree stays
                // rooted at the agent.
                Assert.Same(agent.Root, oldRoot.Parent);
                // Walking the parents up from every node must end at the new root, so no part of
                // the tree is cut off by re-rooting.
                Assert.All(nodes, n =>
                {
                    while (n.Parent != null) n = n.Parent;
                    Assert.Same(agent.Root, n);
                });
            }
            Assert.True(agent.IsInGoal);
        }

        [Fact]
        public void BlockedPathsSendTheAgentAlongAFreeEdgeNotOntoTheGoal()
        {
            var agent = new Agent(new Point(200, 400), new Point(320, 400), 10);
            var planner = new PlannedTree(agent);
            // The chain runs from the root to a at (170, 400), then to b at (200, 440), then to
            // (315, 400) within reach of the goal at (320, 400).
            var a = planner.Add(new Node(170, 400), agent.Root);
            var b = planner.Add(new Node(200, 440), a);
            planner.Add(new Node(315, 400), b);
            var obstacle = MapManager.dynObs[0];
            var before = obstacle.ActPoint;
            // With the first moving obstacle placed at (185, 420), the expected move is a, the
            // root's child, not the goal.
            obstacle.ActPoint = new Point(185, 420);
            try
            {
                Assert.Same(a, planner.PlanAgentMove());
            }
            finally
            {
                // dynObs is static and shared by every test, so its position is restored even when
                // the assertion fails.
                obstacle.ActPoint = before;
            }
        }

        [Fact]
        public void AgentWaitsWithoutATreeNodeNearTheGoalAndStartsInAGoalItStandsOn()
        {
            // The tree holds only the root and the goal is far away, so there is no move and the
            // root stays at X 200.
            var agent = new Agent(new Point(200, 400), new Point(900, 500), 10);
            var planner = new RRT(agent);
            Assert.Null(planner.PlanAgentMove());
            planner.UpdateAgentRoot();
            Assert.Equal(200, agent.Root.X);
            Assert.False(agent.IsInGoal);

            // An agent that starts on its goal is in the goal at once, and stepping it adds no
            // cost.
            var arrived = new Agent(new Point(200, 400), new Point(200, 400), 10);
            Assert.True(arrived.IsInGoal);
            new RRT(arrived).UpdateAgentRoot();
            Assert.True(arrived.IsInGoal);
            Assert.Equal(0, arrived.RealCostOFPath);
        }

        [Fact]
        public void ObstaclesTurnBackAtTheEndsOfTheirLegs()
        {
            var seen = MapManager.dynObs.Select(o => new HashSet<Point>()).ToArray();
            // Twice the longest leg covers one full trip out and back for every obstacle.
            int updates = 2 * MapManager.dynObs.Max(o => o.StepsPerLeg);
            for (int i = 0; i < updates; i++)
            {
                MapManager.UpdateObstacles();
                for (int o = 0; o < seen.Length; o++)
                    seen[o].Add(MapManager.dynObs[o].ActPoint);
            }
            for (int o = 0; o < seen.Length; o++)
            {
                var obs = MapManager.dynObs[o];
                // Integer division gives the whole step per update. For example, with Root.X 100,
                // Goal.X 205 and StepsPerLeg 10, each step is 10 and the far end is at X 200.
                var farEnd = new Point(obs.Root.X + obs.StepsPerLeg * ((obs.Goal.X - obs.Root.X) / obs.StepsPerLeg),
                                       obs.Root.Y + obs.StepsPerLeg * ((obs.Goal.Y - obs.Root.Y) / obs.StepsPerLeg));
                Assert.Contains(obs.Root, seen[o]);
                Assert.Contains(farEnd, seen[o]);
                // Positions 0 through StepsPerLeg give StepsPerLeg + 1 distinct points, and the
                // way back revisits them.
                Assert.Equal(obs.StepsPerLeg + 1, seen[o].Count);
            }
        }

        private class PlannedTree : RRT
        {
            public PlannedTree(Agent agent) : base(agent)
            {
            }

            public Node Add(Node node, Node parent)
            {
                // The edge cost is its straight length. Inserting the node into the spatial index
                // lets neighbour queries find it.
                AddParent(parent, node, Tree.Distance(parent, node));
                tree.Insert(node);
                return node;
            }
        }
    }
}
