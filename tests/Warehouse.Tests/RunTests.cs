/*
 * Runs the warehouse with the Dispatcher and checks the outcome. Full runs in each mode must save
 * statistics that match the ticks the dispatcher recorded. Other tests cover random task
 * generation, ReadTasks without a tasks file, and the canvas text before the first action and
 * without a statistics directory.
 */
using System.IO;
using System.Linq;
using Common.Warehouse;
using DefaultNamespace;
using Newtonsoft.Json.Linq;
using Unity.MLAgents;
using Xunit;

namespace Warehouse.Tests
{
    public class RunTests
    {
        /// <summary>
        /// This is the whole tasks file for the online runs. The first and third tasks use the same
        /// two endpoints in opposite directions, and the second has no Priority.
        /// </summary>
        private const string ThreeTasks = @"[
            {""PickUp"": {""Row"": 1, ""Column"": 1}, ""Delivery"": {""Row"": 1, ""Column"": 4}, ""Priority"": 2},
            {""PickUp"": {""Row"": 4, ""Column"": 1}, ""Delivery"": {""Row"": 4, ""Column"": 4}},
            {""PickUp"": {""Row"": 1, ""Column"": 4}, ""Delivery"": {""Row"": 1, ""Column"": 1}, ""Priority"": 3}]";

        [Theory]
        [InlineData("OfflineCentralized", 1)]
        [InlineData("OfflineDecentralized", 2)]
        [InlineData("OnlineCentralized", 1)]
        [InlineData("OnlineDecentralized", 2)]
        public void EveryTaskIsDeliveredAndTheStatisticsMatchTheTicks(string mode, int agents)
        {
            // Online, a third task waits in the file until a delivery frees a slot.
            var online = mode.StartsWith("Online");
            // Offline runs keep the shipped tasks file; online runs replace all of it with
            // ThreeTasks.
            var scene = Harness.Load(mode, online ? new[] {("tasks.json", "$", ThreeTasks)} : new (string, string, string)[0]);
            var dispatcher = new Dispatcher();

            scene.Run(dispatcher.Exchange);

            var path = Path.Combine(Harness.Folder, Constants.STATS_FILE);
            Assert.Equal("statistics saved to " + path, scene.Canvas.text);
            Assert.Equal(agents, dispatcher.Agents);
            Assert.Equal(online ? 3 : 2, dispatcher.Ticks.Count);
            // Online, exactly one of the three tasks arrives later as a new task.
            Assert.Equal(online ? 1 : 0, dispatcher.NewTasks.Count);
            // The late task is task 2. Suppose the first delivery happens in exchange d. The
            // program sends task 2 with the line of exchange d + 1, and Exchange marks it
            // available at d, so its available tick equals the earliest delivery tick.
            if (online) Assert.Equal(dispatcher.Ticks.Values.Min(ticks => ticks[2]), dispatcher.Ticks[2][0]);
            var stats = JObject.Parse(File.ReadAllText(path));
            foreach (var (id, ticks) in dispatcher.Ticks)
            {
                var taskTimesteps = stats["TaskTimesteps"][id.ToString()];
                // Each recorded tick must match the file's TaskTimesteps for that task id.
                Assert.Equal(ticks, new[] {(int) taskTimesteps["Available"], (int) taskTimesteps["PickedUp"], (int) taskTimesteps["Delivered"]});
                Assert.Equal((int) dispatcher.Tasks[id]["Priority"], (int) stats["TaskPriorities"][id.ToString()]);
            }
            Assert.Equal(dispatcher.Ticks.Values.Max(ticks => ticks[2]), (int) stats["Makespan"]);
            // A task's waiting time counts both ends: a task available at 0 and delivered at 4
            // waited 5 ticks.
            Assert.Equal(dispatcher.Ticks.Values.Max(ticks => ticks[2] - ticks[0] + 1), (int) stats["MaxWaitingTime"]);
            Assert.Equal(dispatcher.Ticks.Values.Sum(ticks => ticks[2] - ticks[0] + 1), (int) stats["TotalWaitingTime"]);
        }

        [Fact]
        public void RandomTasksBringANewTaskOnEndPointsNoCurrentTaskUses()
        {
            // There is no tasks file and tasks are random, with a single robot starting on (2, 1).
            var scene = Harness.Load("OnlineCentralized", ("InputOutput.json", "TasksFile", null),
                ("config.json", "RandomTasks", "true"), ("config.json", "NumberOfRobots", "1"),
                ("config.json", "InitialNodes", @"[{""GridPosition"": {""Row"": 2, ""Column"": 1}, ""Degrees"": 0}]"));
            var dispatcher = new Dispatcher();

            // Once a new task has arrived, the communicator returns null instead of an answer.
            scene.Run(line => dispatcher.NewTasks.Count == 0 ? dispatcher.Exchange(line) : null);

            var newTask = scene.Manager.allTasks[(int) dispatcher.NewTasks.Single()["TaskId"]];
            // Single shows there are exactly two current tasks, the new one and this one.
            var other = scene.Manager.currentTasks.Keys.Single(task => task.TaskId != newTask.TaskId);
            Assert.Contains(newTask, scene.Manager.currentTasks.Keys);
            Assert.NotEqual(newTask.PickUp, newTask.Delivery);
            Assert.All(new[] {newTask.PickUp, newTask.Delivery}, position =>
            {
                Assert.Contains(position, scene.Manager.endPoints.Keys);
                // Neither endpoint of the new task may be used by the other current task.
                Assert.False(other.HasEndPoint(position));
            });
        }

        [Fact]
        public void RandomTasksNeedNoTasksFile()
        {
            // The matrix is empty and there is no file path. With RandomTasks set, no tasks are
            // read and nothing fails.
            var parameters = new WarehouseParameters {Matrix = new int[0][], NumberOfTasks = 2, RandomTasks = true};

            Assert.Empty(new ReadTasks(null, parameters, true).ListOfTasks);
        }

        [Theory]
        [InlineData("OfflineCentralized")]
        [InlineData("OnlineDecentralized")]
        public void TheCanvasWaitsForTheFirstActionAndSaysWhenNoStatisticsAreSaved(string mode)
        {
            // Removing StatsDirectory overrides the path the harness sets first.
            var scene = Harness.Load(mode, ("InputOutput.json", "StatsDirectory", null));
            var dispatcher = new Dispatcher();
            Academy.Instance.Communicator = dispatcher.Exchange;

            // Every step before the first exchange must show the waiting message. The canvas is
            // empty right after the first exchange.
            for (scene.Step(); dispatcher.Exchanges == 0; scene.Step())
                Assert.Equal(Constants.WAITING_MESSAGE, scene.Canvas.text);
            Assert.Equal("", scene.Canvas.text);

            scene.Run();
            // After a full run without a directory, the canvas reports that no statistics were
            // saved.
            Assert.Equal("No statistics saved. No directory was provided.", scene.Canvas.text);
        }
    }
}
