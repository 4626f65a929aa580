/*
 * A tree node, indexed in RBush as a zero-area envelope at its point. Equality compares those
 * envelopes with ==, and Parent links with edge costs form the tree.
 */
using RBush;
using System;
using static System.Math;

namespace DiplomkaSelberix
{
    partial class Node : ISpatialData, IComparable<Node>, IEquatable<Node>
    {
        private readonly Envelope envelope;

        public double CostToParent { get; set; }
        public double CostToRoot { get; set; }
        public Node Parent { get; set; }

        public Node(double X, double Y)
        {
            this.envelope = new Envelope(X, Y, X, Y);
        }

        public bool Equals(Node other) => envelope == other.envelope;

    }
}
