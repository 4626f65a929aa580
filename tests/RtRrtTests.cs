using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using DiplomkaSelberix;
using Xunit;

namespace DiplomkaSelberix.Tests
{
    public class RtRrtTests
    {
        private class PlannedRtRrt : RT_RRT
        {
            public PlannedRtRrt(Agent agent, params double[] samples) : base(agent)
            {
                rand = new PlannerTests.PlannedSamples(samples);
            }
        }

        [Fact]
        public void BiasedSampleIsOffsetAtTheAngleOfTheRootToGoalSlope()
        {
            // The box from the root to the goal is 400 wide and 200 high: a slope of 0.5.
            var agent = new Agent(new Point(200, 400), new Point(600, 600), 10);
            agent.NextStep = agent.Root;
            // A biased sample (0.9) at the root's X (200), offset 30 to the plus side (0.1).
            var planner = new PlannedRtRrt(agent, 0.9, 200, 30, 0.1);
            Assert.Throws<InvalidOperationException>(() => planner.MainLoop());
            var node = planner.ReturnAllNodes().Single(n => n != agent.Root);
            Assert.Equal(Math.Atan(0.5), Math.Atan2(node.Y - 400, node.X - 200), 6);
        }

        [Fact]
        public void RtRrtRunsEndCleanlyOnceTheSteppedAgentIsInItsGoal()
        {
            // Several runs: each arrival has only a chance to sample from the goal itself.
            for (int run = 0; run < 4; run++)
            {
                var agent = new Agent(new Point(200, 400), new Point(320, 460), 10);
                var planner = new RT_RRT(agent);
                var awaitEnd = PlannerTests.StartMainLoop(planner);
                var deadline = DateTime.Now.AddMinutes(1);
                while (!agent.IsInGoal && DateTime.Now < deadline)
                    lock (Constants.TreeLock)
                    {
                        // Meanwhile the planner's thread has checked IsInGoal and waits for the lock.
                        Thread.Sleep(2);
                        planner.UpdateAgentRoot();
                    }
                Assert.True(agent.IsInGoal);
                awaitEnd();
                Assert.True(agent.RealCostOFPath >= Tree.Distance(new Node(200, 400), agent.Goal));
            }
        }
    }
}
