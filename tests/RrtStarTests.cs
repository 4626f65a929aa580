using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DiplomkaSelberix;
using Xunit;

namespace DiplomkaSelberix.Tests
{
    public class RrtStarTests
    {
        /// <summary>
        /// Gives the planned samples in turn, and throws once they are used up.
        /// </summary>
        private class PlannedSamples : Random
        {
            private readonly Queue<int> values;

            public PlannedSamples(int[] values)
            {
                this.values = new Queue<int>(values);
            }

            public override int Next(int maxValue) => values.Dequeue();
        }

        private class PlannedRrtStar : RRT_STAR
        {
            public PlannedRrtStar(Agent agent, params int[] samples) : base(agent)
            {
                rand = new PlannedSamples(samples);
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
