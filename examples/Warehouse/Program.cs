using System;
using System.IO;
using Unity.MLAgents;
using UnityEngine;

namespace WarehouseExample
{
    /// <summary>
    /// The start: loads the mode's scene and runs it, the outside algorithm on standard output and
    /// input. At the end the canvas text and what GUI drew go to standard error.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0 || !Scene.Modes.ContainsKey(args[0]))
            {
                Console.Error.WriteLine("usage: dotnet run --project examples/Warehouse -- " +
                                        $"<{string.Join("|", Scene.Modes.Keys)}> [StreamingAssets folder]");
                return 2;
            }

            if (args.Length > 1) Application.streamingAssetsPath = Path.GetFullPath(args[1]);
            var scene = Scene.Load(args[0]);
            Academy.Instance.Communicator = line =>
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
                return Console.In.ReadLine();
            };
            scene.Run();
            Console.Error.WriteLine(scene.Canvas.text);
            foreach (var drawn in GUI.screen) Console.Error.WriteLine(drawn);
            return 0;
        }
    }
}
