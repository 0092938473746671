using System.ComponentModel;
using Newtonsoft.Json;

namespace Common.Scripts
{
    /// <summary>
    /// Object that represents a task in the simulation
    /// </summary>
    public class Task
    {
        /// <summary>
        /// If PickUp or Delivery is missing from the JSON, deserialisation throws.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public Position PickUp { get; set; }
        [JsonProperty(Required = Required.Always)]
        public Position Delivery { get; set; }
        
        // If no Release Time or Priority are present in the config file, they'll have these values
        [DefaultValue(0)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public int ReleaseTime { get; set; } // when will the task be released in the system - to be started 
        [DefaultValue(1)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public int Priority { get; set; } // priority of the task - to be completed - (expected time, i.e expected)
        // Number of the task in the config file (used in the SideChannel API when the action choice is made)
        public int TaskId { get; set; }

        /// <summary>
        /// Constructor of a Task
        /// </summary>
        /// <param name="pickUp">the pickup location of the task</param>
        /// <param name="delivery">the delivery location of the task</param>
        /// <param name="releaseTime">the release time of the task</param>
        /// <param name="priority">the priority time of the task</param>
        public Task(Position pickUp, Position delivery, int releaseTime, int priority)
        {
            this.PickUp = pickUp;
            this.Delivery = delivery;
            this.ReleaseTime = releaseTime;
            this.Priority = priority;
        }


        /// <summary>
        /// pos must not be null, since Equals is called on it.
        /// </summary>
        public bool HasEndPoint(Position pos)
        {
            return pos.Equals(PickUp) || pos.Equals(Delivery);
        }

        #region Equals methods

        /// <summary>
        /// Only TaskId counts for equality and hashing. Tasks must get distinct ids before being
        /// used as keys in currentTasks, because two tasks left at 0 are equal.
        /// </summary>
        protected bool Equals(Task other)
        {
            return TaskId == other.TaskId;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Task) obj);
        }

        public override int GetHashCode()
        {
            return TaskId;
        }

        #endregion

        public override string ToString()
        {
            return $"[{PickUp}, {Delivery}]";
        }
    }
}
