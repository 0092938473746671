/*
 * Gathers the fixed values shared across the simulation: tile and robot sizes, scene colours,
 * camera speeds, object and channel names, the integer codes of the warehouse matrix, task
 * priorities and file names.
 */
using UnityEngine;


namespace DefaultNamespace
{
    public static class Constants
    {
        /// <summary>
        /// This one is const while the rest are static readonly, since Color values cannot be
        /// compile-time constants.
        /// </summary>
        public const string STATS_FILE = "Stats.json";
        
        public static readonly int OBSERVATION_SIZE = 4;
        public static readonly int ACTION_SIZE = 6;

        public static readonly Color COLOR_WALL = Color.black;
        public static readonly Color COLOR_TILE = Color.white;
        /// <summary>
        /// The endpoint colour is a light blue, built from half red, half green and full blue.
        /// </summary>
        public static readonly Color COLOR_ENDPOINT = new Color(0.5f, 0.5f, 1.0f);
        public static readonly Color COLOR_PARKING = Color.gray;
        
        public static readonly float SIZE_TILE = 1.0f;
        public static readonly float HEIGHT_TILE = 0.2f;
        public static readonly float HEIGHT_WALL = 1.0f;
        public static readonly float SCALE_ROBOT = 0.49f;
        public static readonly float Y_ROBOT_FLOATING = 0.2f;
        
        public static readonly float CAMERA_SPEED = 10.0f;
        public static readonly float CAMERA_SENSITIVITY = 3.0f;
        
        public static readonly string WAITING_MESSAGE = "WAITING FOR ACTIONS ALGORITHM";
        
        public static readonly string ENDPOINT_CROSS_PART_1 = "x1";
        public static readonly string ENDPOINT_CROSS_PART_2 = "x2";
        public static readonly string ENDPOINT_TEXT = "text";
        
        public static readonly string ROBOT_AGENT = "Agent";
        public static readonly string ROBOT_AGENTCUBE_BLUE =  "AgentCube_Blue";
        public static readonly string ROBOT_CROSS_PART_1 = "x1";
        public static readonly string ROBOT_CROSS_PART_2 = "x2";
        
        public static readonly string ENV_SIDE_CHANNEL_ID = "621f0a70-4f87-11ea-a6bf-784f4387d1f7";
        public static readonly string TASK_SIDE_CHANNEL_ID = "c11ab982-82b8-4194-b387-3bd0fe9ebdc7";

        /// <summary>
        /// These are the matrix cell codes, and ReadTasks accepts a task only when both its pickup
        /// and delivery cells hold CODE_ENDPOINT, which is 3.
        /// </summary>
        public static readonly int CODE_WALL = 1;
        public static readonly int CODE_TILE = 0;
        public static readonly int CODE_ENDPOINT = 3;
        public static readonly int CODE_PARKING = 2;
        
        /// <summary>
        /// ReadTasks rejects any task whose priority is not one of these three values, so a
        /// priority of 0 or 4 raises an exception.
        /// </summary>
        public static readonly int PRIORITY_LOW = 1;
        public static readonly int PRIORITY_MEDIUM = 2;
        public static readonly int PRIORITY_HIGH = 3;
        
        /// <summary>
        /// This file name also appears in the error messages that InputOutput throws.
        /// </summary>
        public static readonly string INPUT_OUTPUT_FILE = "InputOutput.json";
    }
}
