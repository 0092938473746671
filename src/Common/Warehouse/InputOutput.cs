/*
 * Holds the input and output paths read from the input-output JSON file. Before a run, it checks
 * that the directories these paths point into exist, and it throws on the first one that does not.
 */
using System.IO;
using DefaultNamespace;
using Newtonsoft.Json;
using UnityEngine;

namespace Common.Warehouse
{
    public class InputOutput
    {
        /// <summary>
        /// Deserialization fails when ConfigFile is missing, while TasksFile and StatsDirectory are
        /// optional and may stay null.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string ConfigFile { get; set; }
        public string TasksFile { get; set; }
        public string StatsDirectory { get; set; }

        // Check if specified files that are required in simulation actually exists
        public void CheckValidityFromJson()
        {
            // Only the containing directory is tested, not the file itself, and an absolute
            // ConfigFile replaces the StreamingAssets prefix in Path.Combine.
            var pathToConfig = Path.Combine(Application.streamingAssetsPath, ConfigFile);
            if (!Directory.Exists(Path.GetDirectoryName(pathToConfig)))
            {
                throw new System.Exception($"Directory provided in {Constants.INPUT_OUTPUT_FILE} does not exist: " +
                    $"{Path.GetDirectoryName(pathToConfig)}");
            }

            if (TasksFile != null && !Directory.Exists(Path.GetDirectoryName(Path.Combine(Application.streamingAssetsPath, TasksFile))))
            {
                throw new System.Exception($"Directory provided in {Constants.INPUT_OUTPUT_FILE} does not exist: " +
                    $"{Path.GetDirectoryName(Path.Combine(Application.streamingAssetsPath, TasksFile))}");
            }
            
            // Unlike the two file paths, StatsDirectory is checked exactly as given, not relative
            // to StreamingAssets.
            if (StatsDirectory != null && !Directory.Exists(StatsDirectory))
            {
                throw new System.Exception($"Directory provided in {Constants.INPUT_OUTPUT_FILE} does not exist: " +
                    $"{StatsDirectory}");
            }
        }
    }
}
