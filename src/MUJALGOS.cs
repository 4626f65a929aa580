/*
 * Shows the map with static obstacles in black and moving ones in red, and lets the user pick one
 * of four tree planners and start it from the left-click start point toward the right-click goal.
 * Start builds a fresh Agent and planner and runs the planner's MainLoop on a background thread,
 * while a 100 ms UI timer moves obstacles, advances the agent's root, refreshes the statistics
 * label and repaints the tree, the current path and the agent. The planner thread and the timer
 * share the agent and planner fields, and the planners take Constants.TreeLock while they change
 * the tree.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace DiplomkaSelberix
{
    /// <summary>
    /// The main window: the map on the left, the planner choice, buttons and labels on the right.
    /// A left click on the map sets the start of the next run, a right click its goal.
    /// </summary>
    internal class MUJALGOS : Form
    {
        /// <summary>
        /// Passed to every Agent built in StartRun.
        /// </summary>
        private const int VELOCITY = 10;
        private readonly ComboBox planners = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly Button pauseButton = new Button { Text = "Pause" };
        private readonly Label info = new Label();
        private Point start = new Point(30, 700);
        private Point goal = new Point(1000, 50);
        private Agent agent;
        private BaseSearch planner;
        private Thread search;

        public MUJALGOS()
        {
            Text = "Path planning";
            // The client area is the map plus a 170 px column on the right for the controls.
            ClientSize = new Size(Constants.WIDTH_OF_WINDOW + 170, Constants.HEIGHT_OF_WINDOW);
            DoubleBuffered = true;
            // The controls column starts 10 px to the right of the map's edge.
            int left = Constants.WIDTH_OF_WINDOW + 10;
            planners.Items.AddRange(new object[] { "RRT", "RRT*", "RRT#", "RT-RRT*" });
            planners.SelectedIndex = 0;
            planners.SetBounds(left, 10, 150, 25);
            var startButton = new Button { Text = "Start" };
            startButton.SetBounds(left, 45, 150, 30);
            startButton.Click += StartRun;
            pauseButton.SetBounds(left, 85, 150, 30);
            pauseButton.Click += PauseRun;
            info.SetBounds(left, 130, 150, 120);
            Controls.AddRange(new Control[] { planners, startButton, pauseButton, info });

            // A Windows Forms timer raises Tick on the UI thread, so Tick can set control text and
            // call Invalidate directly.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += Tick;
            timer.Start();
        }

        private void StartRun(object sender, EventArgs e)
        {
            // Clears the old planner's run flag before the field is replaced; its thread is not
            // joined.
            if (planner != null)
                planner.SearchRunning = false;
            // Start and goal are copied into a new Agent here, so clicks made during a run only
            // take effect at the next Start.
            agent = new Agent(start, goal, VELOCITY);
            switch (planners.SelectedIndex)
            {
                case 0: planner = new RRT(agent); break;
                case 1: planner = new RRT_STAR(agent); break;
                case 2: planner = new RRT_SHARP(agent); break;
                // Index 3, and any other index, selects RT-RRT*.
                default: planner = new RT_RRT(agent); break;
            }
            pauseButton.Text = "Pause";
            RunSearch();
        }

        private void RunSearch()
        {
            // A background thread does not keep the process alive once the window closes.
            search = new Thread(planner.MainLoop) { IsBackground = true };
            search.Start();
        }

        /// <summary>
        /// RRT waits while paused; the other planners' MainLoop returns, so Resume starts it again.
        /// </summary>
        private void PauseRun(object sender, EventArgs e)
        {
            if (planner == null)
                return;
            planner.SearchRunning = !planner.SearchRunning;
            pauseButton.Text = planner.SearchRunning ? "Pause" : "Resume";
            // The IsAlive check starts a new thread only after the previous MainLoop has returned,
            // so one planner never has two loops at once.
            if (planner.SearchRunning && !search.IsAlive)
                RunSearch();
        }

        private void Tick(object sender, EventArgs e)
        {
            // Obstacles move on every tick, even before any run has started.
            MapManager.UpdateObstacles();
            // planner and agent are only set together in StartRun, so a non-null planner means
            // agent is set as well.
            if (planner != null && !agent.IsInGoal)
                planner.UpdateAgentRoot();
            if (agent != null)
            {
                // double.MaxValue marks that no path has been estimated yet and is shown as
                // "none".
                var estimated = agent.EstimatedCostOFPath == double.MaxValue ? "none" : agent.EstimatedCostOFPath.ToString("F1");
                info.Text = $"Nodes: {agent.NumberOfNodes}\nEstimated cost: {estimated}\nReal cost: {agent.RealCostOFPath:F1}\nGoal reached: {(agent.IsInGoal ? "yes" : "no")}";
            }
            Invalidate();
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // Clicks on the controls column are ignored.
            if (e.X >= Constants.WIDTH_OF_WINDOW)
                return;
            if (e.Button == MouseButtons.Left)
                start = e.Location;
            else if (e.Button == MouseButtons.Right)
                goal = e.Location;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            // Only the map area is painted; the controls column keeps the form's background.
            g.FillRectangle(Brushes.White, 0, 0, Constants.WIDTH_OF_WINDOW, Constants.HEIGHT_OF_WINDOW);
            g.FillRectangles(Brushes.Black, MapManager.staticObs);
            g.FillRectangles(Brushes.Red, MapManager.GetDynObstacles());
            if (planner != null)
            {
                // Each node is drawn as an edge to its parent; a node with no parent draws
                // nothing.
                foreach (var node in planner.ReturnAllNodes())
                {
                    var parent = node.Parent;
                    if (parent != null)
                        g.DrawLine(Pens.LightSteelBlue, ToPoint(node), ToPoint(parent));
                }
                var path = agent.Path;
                // DrawLines needs at least two points, so a path of zero or one node is skipped.
                if (path != null && path.Count > 1)
                    g.DrawLines(Pens.Blue, path.Select(ToPoint).ToArray());
                // A 12 px disc centred on the agent's root.
                g.FillEllipse(Brushes.DarkOrange, (float)agent.Root.X - 6, (float)agent.Root.Y - 6, 12, 12);
            }
            g.FillRectangle(Brushes.Green, start.X - 5, start.Y - 5, 10, 10);
            int r = Constants.RADIUS_OF_GOAL_REGION;
            // The goal region is a circle of radius r: the bounding box starts at (goal.X - r,
            // goal.Y - r) and is 2r wide and high.
            g.DrawEllipse(Pens.Green, goal.X - r, goal.Y - r, 2 * r, 2 * r);
        }

        private static PointF ToPoint(Node node)
        {
            return new PointF((float)node.X, (float)node.Y);
        }
    }
}
