using System;
using System.Drawing;
using System.Linq;
using DiplomkaSelberix;
using Xunit;

namespace DiplomkaSelberix.Tests
{
    public class RrtStarTests
    {
        private class PlannedRrtStar : RRT_STAR
        {
            public PlannedRrtStar(Agent agent, params double[] samples) : base(agent)
            {
                rand = new PlannerTests.PlannedSamples(samples);
            }
        }

        [Fact]
        public void RewiringTakesTheCheapestCandidateNotTheLastCheaperOne()
        {
            var agent = new Agent(new Point(200, 400), new Point(900, 100), 10);
            // (214, 374) hangs off (230, 380) at a cost of 53.1. The last sample makes two of its
            // neighbours cheaper candidates: (210, 382), at 29.5 through it, and (220, 377), met
            // later, at 38.5.
            var planner = new PlannedRrtStar(agent, 230, 380, 214, 374, 210, 382, 220, 377);
            Assert.Throws<InvalidOperationException>(() => planner.MainLoop());
            var node = planner.ReturnAllNodes().Single(n => n.X == 214 && n.Y == 374);
            Assert.Equal(210, node.Parent.X);
            Assert.Equal(382, node.Parent.Y);
        }
    }
}
