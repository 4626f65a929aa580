using RBush;

namespace DiplomkaSelberix
{
    /// <summary>
    /// The point and its RBush envelope: a node is stored as a zero-size envelope at (X, Y).
    /// </summary>
    partial class Node
    {
        public double X => envelope.MinX;
        public double Y => envelope.MinY;

        public ref readonly Envelope Envelope => ref envelope;

        /// <summary>
        /// Orders by X, then Y, so that it agrees with Equals.
        /// </summary>
        public int CompareTo(Node other)
        {
            int byX = X.CompareTo(other.X);
            return byX != 0 ? byX : Y.CompareTo(other.Y);
        }
    }
}
