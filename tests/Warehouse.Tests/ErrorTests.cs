/*
 * Checks how a run reacts to bad input. Each case loads a mode's scene with JSON edits to its
 * copied input, runs it against a Dispatcher or a hand-written answer, and checks the canvas text
 * and how the run ended. Invalid files stop the run before the scene is built, so there are no
 * parameters and no renderers. A pick-up or delivery away from the task's cell stops the run
 * mid-way without writing statistics. An assignment of an unknown task id is passed over, and the
 * run finishes normally.
 */
using System.IO;
using DefaultNamespace;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Warehouse.Tests
{
    public class ErrorTests
    {
        /// <summary>
        /// Each row gives a mode, the file to edit, a JSON path in that file, the JSON to put at
        /// that path, and the start of the expected message. For example, setting the first task's
        /// Priority to 5 must produce "...has a invalid priority: 5".
        /// </summary>
        [Theory]
        [InlineData("OfflineCentralized", "InputOutput.json", "ConfigFile", "'missing/config.json'", "Directory provided in InputOutput.json does not exist: ")]
        [InlineData("OfflineCentralized", "config.json", "Rotation", "40", "Invalid rotation 40 in config file. Should be a divisor of 90.")]
        [InlineData("OnlineCentralized", "config.json", "NumberOfRobots", "3", "Number of robots (3) does not coincide with number of initial nodes (2).")]
        [InlineData("OfflineDecentralized", "config.json", "InitialNodes[0].GridPosition.Column", "2", "Initial node [(2, 2), 0] is not a parking node.")]
        [InlineData("OnlineDecentralized", "config.json", "NumberOfTasks", "3", "In online mode, the number of endpoints (4) should be at least double times NumberOfTasks (3)")]
        [InlineData("OfflineCentralized", "config.json", "RandomTasks", "true", "In an offline setting, RandomTasks parameter must be false")]
        [InlineData("OfflineCentralized", "tasks.json", "[0].PickUp.Column", "2", "Pick up in provided task [(1, 2), (1, 4)] does not correspond to an endpoint.")]
        [InlineData("OfflineCentralized", "tasks.json", "[0].Priority", "5", "Provided task [(1, 1), (1, 4)] has a invalid priority: 5")]
        [InlineData("OnlineCentralized", "tasks.json", "[0].ReleaseTime", "3", "Release times for tasks are not allowed in online setting. ")]
        [InlineData("OfflineDecentralized", "config.json", "NumberOfTasks", "3", "Provided list of tasks contains 2 tasks but there are at least NumberOfTasks (3) tasks needed")]
        public void InvalidInputStopsTheRunUnbuiltWithTheMessage(string mode, string file, string path, string json, string message)
        {
            // The edit goes to a fresh temporary copy of the input, so no case sees another case's
            // changes.
            var scene = Harness.Load(mode, (file, path, json));

            scene.Run(new Dispatcher().Exchange);

            // Only the start of the message is checked, because some messages continue; the
            // missing-directory message goes on after its colon.
            Assert.StartsWith(message, scene.Canvas.text);
            Assert.True(scene.Manager.simulationDone);
            // A null parameters object and no Renderer anywhere in the scene show that the run
            // stopped before the warehouse was built.
            Assert.Null(scene.Manager.parameters);
            Assert.Empty(Object.FindObjectsOfType<Renderer>());
        }

        [Theory]
        [InlineData("OfflineCentralized", 2, 1, 1, 0, "at location (2, 1) received pickup action but its pickup location is (1, 1)")]
        [InlineData("OnlineDecentralized", 1, 1, 0, 1, "at location (1, 1) received deliver action but its deliver location is (1, 4)")]
        public void APickUpOrDeliveryOffTheTaskCellStopsTheRun(string mode, int row, int column, int pickUp, int deliver, string message)
        {
            var scene = Harness.Load(mode);
            var ids = scene.RobotIds();

            // The first robot is assigned task 0 and ordered to (row, column) with the given
            // pick-up and deliver flags; the other robot is sent to (3, 1) with no action. In the
            // first row the robot picks up at (2, 1), but task 0's pick-up is (1, 1).
            scene.Run(line => Dispatcher.Answer(line, id => id == ids[0] ? new[] {id, row, column, 0, pickUp, deliver} : new[] {id, 3, 1, 0, 0, 0}, (0, ids[0])));

            // Only the end of the message is fixed here: the location and the expected location.
            Assert.EndsWith(message, scene.Canvas.text);
            Assert.True(scene.Manager.simulationDone);
            // A run stopped this way writes no statistics file into the harness folder.
            Assert.False(File.Exists(Path.Combine(Harness.Folder, Constants.STATS_FILE)));
        }

        [Fact]
        public void AnAssignmentOfAnUnknownTaskIsSkippedAndTheRunGoesOn()
        {
            var scene = Harness.Load("OnlineCentralized");
            var dispatcher = new Dispatcher();

            scene.Run(line =>
            {
                // The dispatcher's real answer is kept. A task-channel message assigning task 99
                // to the first robot is inserted ahead of the real assignments.
                var answer = JObject.Parse(dispatcher.Exchange(line));
                ((JArray) answer["SideChannels"]).Insert(0, JObject.FromObject(new
                {
                    ChannelId = Constants.TASK_SIDE_CHANNEL_ID,
                    Message = JsonConvert.SerializeObject(new {TaskId = 99, InstanceId = scene.RobotIds()[0]})
                }));
                return answer.ToString(Formatting.None);
            });

            // Only the two shipped tasks are recorded, and the statistics are still saved, so the
            // unknown assignment did not stop the run.
            Assert.Equal(2, dispatcher.Ticks.Count);
            Assert.StartsWith("statistics saved to ", scene.Canvas.text);
        }
    }
}
