/*
 * Wraps an RBush spatial index of nodes and adds static helpers that walk Parent links. The path
 * helpers climb from a node until they reach a node equal to the given root, so the root must be
 * an ancestor. The search methods query square envelopes around a point. FindAllNodes is the only
 * method here that takes TreeLock.
 */
using RBush;
using System;
using System.Collections.Generic;
using static System.Math;

namespace DiplomkaSelberix
{
    class Tree
    {
        private RBush<Node> tree;

        public Tree()
        {
            // 9 is the maximum number of entries per R-tree node passed to RBush.
            this.tree = new RBush<Node>(9);
        }

        public Tree(Node root) : this()
        {
            this.tree.Insert(root);
        }

        public void Clear()
        {
            this.tree.Clear();
        }

        public void Delete(List<Node> nodes)
        {
            foreach (var item in nodes)
                this.tree.Delete(item);
        }

        /// <summary>
        /// Climbs until the current node's parent equals root, returning root's child on that
        /// branch. A node that is already a child of root comes back unchanged.
        /// </summary>
        public static Node GetNextNode(Node node, Node root)
        {
            var tmp = node;
            while (true)
            {
                if (root.Equals(tmp.Parent))
                {
                    break;
                }
                else
                {
                    tmp = tmp.Parent;
                }
            }
            return tmp;
        }

        /// <summary>
        /// Lists nodes from node up to, but not including, root. A chain n3→n2→n1→root gives [n3,
        /// n2, n1], and a node equal to root gives an empty list.
        /// </summary>
        public static List<Node> GetPath(Node node, Node root)
        {
            List<Node> path = new List<Node>();
            var tmp = node;
            while (true)
            {
                if (root.Equals(tmp))
                {
                    break;
                }
                path.Add(tmp);
                tmp = tmp.Parent;
            }
            return path;
        }

        /// <summary>
        /// Sums CostToParent along the same climb. For that chain, edge costs 5, 4 and 3 give 12.
        /// CostToRoot is not read.
        /// </summary>
        public static double LenghtOfShortestPath(Node node, Node root)
        {
            var tmp = node;
            double cost = 0;
            while (true)
            {
                if (root.Equals(tmp))
                {
                    break;
                }
                cost += tmp.CostToParent;
                tmp = tmp.Parent;
            }
            return cost;
        }

        public static double Distance(Node node1, Node node2)
        {

            return Sqrt(Pow(node1.X - node2.X, 2) + Pow(node1.Y - node2.Y, 2));
        }

        /// <summary>
        /// A square box of half-width area, so its corners lie area·√2 from the point. RBush
        /// returns each node whose envelope intersects the box.
        /// </summary>
        public IReadOnlyList<Node> FindClosestNodes(Node point, int area)
        {
            var envelope = new Envelope(point.X - area, point.Y - area, point.X + area, point.Y + area);
            return this.tree.Search(envelope);
        }
        /// <summary>
        /// Doubles the box from 20 until a hit lies within the box's half-width, so no node outside
        /// the box is nearer; on an empty tree it never ends.
        /// </summary>
        public Node FindClosestNode(Node point)
        {
            var area = 20;
            Node neighbour = null;
            while (true)
            {
                var envelope = new Envelope(point.X - area, point.Y - area, point.X + area, point.Y + area);
                var nodes = this.tree.Search(envelope);
                if (nodes.Count > 0)
                {
                    var minDist = Double.MaxValue;
                    foreach (var node in nodes)
                    {
                        var distance = Distance(point, node);
                        if (distance < minDist)
                        {
                            neighbour = node;
                            minDist = distance;
                        }
                    }
                    // A hit in a corner of the box can be farther than a node just outside its edge.
                    if (minDist <= area)
                        break;
                }
                area *= 2;
            }
            return neighbour;
        }
        /// <summary>
        /// A box of half-width 1 around the point, so nearby nodes may be returned too.
        /// </summary>
        public IReadOnlyList<Node> FindRootNode(Node point)
        {
            var envelope = new Envelope(point.X - 1, point.Y - 1, point.X + 1, point.Y + 1);
            return this.tree.Search(envelope);
        }

        public IReadOnlyList<Node> FindAllNodes()
        {
            lock (Constants.TreeLock)
            {
                // Search() with no envelope returns every indexed node.
                return this.tree.Search();
            }
        }
        public void Insert(Node point)
        {
            this.tree.Insert(point);
        }

        public int Count => this.tree.Count;
    }
}
