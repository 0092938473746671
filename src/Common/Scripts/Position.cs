/*
 * Grid cell coordinates with value equality and hashing, so separate instances with the same row
 * and column match as dictionary keys.
 */
using Newtonsoft.Json;

namespace Common.Scripts
{
    [JsonObject(ItemRequired = Required.Always)]
    public class Position
    {
        public int Row { get; set; }
        public int Column { get; set; }

        public Position(int row, int column)
        {
            this.Row = row;
            this.Column = column;
        }

        protected bool Equals(Position other)
        {
            return Row == other.Row && Column == other.Column;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((Position) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // (2, 3) hashes to 794 XOR 3, which is 793.
                return (Row * 397) ^ Column;
            }
        }

        public override string ToString()
        {
            return $"({Row}, {Column})";
        }
    }
}
