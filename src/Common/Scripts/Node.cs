/*
 * A robot pose on the grid: a Position plus a heading in degrees, compared by value so equal poses
 * match. Newtonsoft requires both members when deserializing.
 */
using Newtonsoft.Json;

namespace Common.Scripts
{
    /// <summary>
    /// class that represents a Node of the Grid. I.E. the standard way of positioning the robot (i.e sampling space)
    /// </summary>
    [JsonObject(ItemRequired = Required.Always)]
    public class Node
    {
        public Position GridPosition { get; set; }
        public int Degrees { get; }

        public Node(Position pos, int degrees)
        {
            this.GridPosition = pos;
            this.Degrees = degrees;
        }

        protected bool Equals(Node other)
        {
            // Static object.Equals tolerates a null GridPosition and otherwise uses Position's
            // value equality.
            return Equals(GridPosition, other.GridPosition) && Degrees == other.Degrees;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Node) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A position hash of 5 with 90 degrees gives 1985 XOR 90, which is 1947. Unchecked
                // lets large products wrap instead of throwing.
                return ((GridPosition != null ? GridPosition.GetHashCode() : 0) * 397) ^ Degrees;
            }
        }

        public override string ToString()
        {
            return $"[({GridPosition.Row}, {GridPosition.Column}), {Degrees}]";
        }
    }
}
