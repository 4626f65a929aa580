/*
 * Holds the map's obstacles and the collision tests the planners use. Static rectangles are fixed.
 * Dynamic obstacles shuttle along their segments, one step per UpdateObstacles call, and
 * GetDynObstacles turns their current centres into square boxes. IsPathFree samples a segment and
 * tests a robot-sized square at each sample against a given rectangle set. IsPathFreeForMove
 * applies that test to each edge of a tree branch, using the dynamic boxes.
 */
using System;
using System.Drawing;

namespace DiplomkaSelberix
{
    static class MapManager
    {
        public static readonly Rectangle[] staticObs = {
            new Rectangle(400, 0, 35,250),
            new Rectangle(0, 215, 150,35),
            new Rectangle(115, 90, 35, 125),
            new Rectangle(382, 410, 70, 70),
            new Rectangle(515, 500, 35,250),
            new Rectangle(880,615,220,35),
            new Rectangle(710, 200, 300,35),
            new Rectangle(800, 60, 35,140),
            new Rectangle(570, 60, 120,35),
        };

        /// <summary>
        /// Each entry gives, in order, endpoint Root, endpoint Goal, velocity and box side.
        /// </summary>
        public static readonly Obstacle[] dynObs =
        {
            new Obstacle(new Point(20, 40), new Point(220, 40), 10, 15),
            new Obstacle(new Point(500, 20), new Point(500, 650), 10, 20),
            new Obstacle(new Point(50, 320), new Point(350, 720), 10, 25),
            new Obstacle(new Point(530, 120), new Point(530, 350), 10, 25),
            new Obstacle(new Point(750, 80), new Point(350, 700), 10, 15),
            new Obstacle(new Point(610, 700), new Point(1000, 335), 10, 20),
            new Obstacle(new Point(50, 320), new Point(1080, 320), 10, 20),
        };

        /// <summary>
        /// Tests only the static rectangles, with coordinates truncated to int. Rectangle.Contains
        /// leaves out the right and bottom edges.
        /// </summary>
        public static bool IsPointObstacle(Node node)
        {
            foreach (var rect in staticObs)
            {
                if (rect.Contains((int)node.X, (int)node.Y))
                    return true;
            }
            return false;
        }

        public static Rectangle[] GetDynObstacles()
        {
            var rectangles = new Rectangle[dynObs.Length];
            for (int i = 0; i < dynObs.Length; i++)
            {
                // The box is centred on ActPoint. A Scale of 15 at (100,100) gives top-left
                // (93,93) with side 15, since 15 / 2 is 7.
                rectangles[i] = new Rectangle(dynObs[i].ActPoint.X - dynObs[i].Scale / 2, dynObs[i].ActPoint.Y - dynObs[i].Scale / 2, dynObs[i].Scale, dynObs[i].Scale);
            }
            return rectangles;
        }

        public static void UpdateObstacles()
        {
            foreach (var obs in dynObs)
            {
                // Per-step offset; integer division, so after StepsPerLeg steps the obstacle may
                // fall slightly short of Goal.
                var disX = (obs.Goal.X - obs.Root.X) / obs.StepsPerLeg;
                var disY = (obs.Goal.Y - obs.Root.Y) / obs.StepsPerLeg;
                // After StepsPerLeg + 1 moves it changes direction and counts again from 1.
                if (obs.StepsPerLeg < obs.Iteration)
                {
                    obs.Forward = !obs.Forward;
                    obs.Iteration = 1;
                }
                if (obs.Forward)
                    obs.ActPoint = new Point(obs.ActPoint.X + disX, obs.ActPoint.Y + disY);
                else
                    obs.ActPoint = new Point(obs.ActPoint.X - disX, obs.ActPoint.Y - disY);
                obs.Iteration++;

            }
        }

        /// <summary>
        /// Samples start at t = 0.05 and rise in steps of 0.05 while below 1, so point1 itself is
        /// not tested. Each sample is the interpolated point truncated to int.
        /// </summary>
        public static bool IsPathFree(Node point1, Node point2, Rectangle[] rectangles)
        {
            var step = 0.05;
            // A 12 by 12 square centred on each sample, offset by 6.
            var robDim = 12;
            while (step < 1)
            {
                var tmpX = (int)((1 - step) * point1.X + step * point2.X);
                var tmpY = (int)((1 - step) * point1.Y + step * point2.Y);
                step += 0.05;

                foreach (var rect in rectangles)
                {
                    // IntersectsWith needs overlap of positive area, so boxes that only touch
                    // edges do not block.
                    if (rect.IntersectsWith(new Rectangle(tmpX - robDim / 2, tmpY - robDim / 2, robDim, robDim)))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks each consecutive pair of GetPath(goal, root) against the current dynamic boxes. A
        /// one-node path has no pairs and counts as free.
        /// </summary>
        internal static bool IsPathFreeForMove(Node goal, Node root)
        {
            var path = Tree.GetPath(goal, root);
            var rectangles = GetDynObstacles();
            for (int i = 0; i < path.Count - 1; i++)
            {
                if (!IsPathFree(path[i], path[i + 1], rectangles))
                    return false;
            }
            return true;
        }
    }
}
