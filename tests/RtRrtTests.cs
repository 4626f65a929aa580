using System;
using System.Drawing;
using System.Threading;
using DiplomkaSelberix;
using Xunit;

namespace DiplomkaSelberix.Tests
{
    public class RtRrtTests
    {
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
                    lock (Constants._object)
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
