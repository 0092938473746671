/*
 * Loads warehouse parameters from a JSON file whose path is taken relative to Unity's
 * StreamingAssets folder, then has the parameters check themselves for the online or offline mode.
 */
using System.IO;
using Newtonsoft.Json;
using UnityEngine;


namespace Common.Warehouse
{
    public class ConfigReader
    {
        private string ConfigPath { get; set; }
        private bool IsOnline { get; set; }

        public ConfigReader(string pathToFile, bool isOnline)
        {
            this.ConfigPath = pathToFile;
            this.IsOnline = isOnline;
        }

        public WarehouseParameters ReadJsonConfig()
        {
            WarehouseParameters parameters = JsonConvert.DeserializeObject<WarehouseParameters>(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, ConfigPath)));
            
            // Newtonsoft returns null for an empty file, which then skips the check and is
            // returned as is.
            if (parameters != null)
            {
                parameters.CheckParameterValidity(IsOnline);
            }

            return parameters;
        }
    }
}
