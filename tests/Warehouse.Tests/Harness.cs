/*
 * Support for the tests. Load builds a fresh temporary copy of the shipped StreamingAssets input,
 * applies JSON edits to it, points the application's streaming assets path at it and loads the
 * mode's scene. Run installs a function from each outgoing line to its answer as the Academy
 * communicator, then runs the scene. Dispatcher is such a function: it plays the outside
 * algorithm, tracks robots and tasks from the messages it reads, and records per-task ticks that
 * the tests compare with the saved statistics. Folder is shared static state, and each Load
 * deletes the previous one, so only one scene's input exists at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DefaultNamespace;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unity.MLAgents;
using UnityEngine;
using WarehouseExample;

namespace Warehouse.Tests
{
    public static class Harness
    {
        /// <summary>
        /// This is the folder of the most recent Load; tests read the statistics file from it.
        /// </summary>
        public static string Folder { get; private set; }

        /// <summary>
        /// Loads the mode's scene on a copy of the shipped input, StatsDirectory pointing at the copy,
        /// with each change applied: a JSON path ("$" for the whole file) and the JSON to put there,
        /// or null to remove it.
        /// </summary>
        public static Scene Load(string mode, params (string File, string Path, string Json)[] changes)
        {
            // The previous test's folder is deleted with its contents before a new one is created.
            if (Folder != null) Directory.Delete(Folder, true);
            Folder = Directory.CreateTempSubdirectory("warehouse").FullName;
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "StreamingAssets")))
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            // The StatsDirectory edit is prepended so it is applied first. A later change to the
            // same path, such as null to remove it, then overrides it. JsonConvert.ToString turns
            // the folder into a quoted, escaped JSON string.
            foreach (var (file, path, json) in changes.Prepend(("InputOutput.json", "StatsDirectory", JsonConvert.ToString(Folder))))
            {
                // Each change reads the file again and writes it back, so several changes to one
                // file add up. A path that matches nothing makes SelectToken return null, and the
                // next call throws.
                var root = JToken.Parse(File.ReadAllText(Path.Combine(Folder, file)));
                // "$" replaces the whole document. A null value removes the token's parent, which
                // for an object property is the name and value pair. Any other value replaces the
                // token in place.
                if (path == "$") root = JToken.Parse(json);
                else if (json == null) root.SelectToken(path).Parent.Remove();
                else root.SelectToken(path).Replace(JToken.Parse(json));
                File.WriteAllText(Path.Combine(Folder, file), root.ToString());
            }

            // Input is read from the copy from now on; the shipped files are never changed.
            Application.streamingAssetsPath = Folder;
            return Scene.Load(mode);
        }

        public static void Run(this Scene scene, Func<string, string> algorithm)
        {
            // The communicator is set before the run starts, so every exchange of this run goes
            // through the given function.
            Academy.Instance.Communicator = algorithm;
            scene.Run();
        }

        /// <summary>
        /// Ids come in the order of the robotGameObjects dictionary's keys; tests treat ids[0] as
        /// the first robot.
        /// </summary>
        public static int[] RobotIds(this Scene scene) => scene.Manager.robotGameObjects.Keys.ToArray();
    }

    /// <summary>
    /// Plays the outside algorithm: reads the init message and the new tasks, hands each free task to
    /// an idle robot, moves every robot a tile a tick (rows first) to its pick-up and then its
    /// delivery, picking up and delivering there. Records each task's ticks: available, picked up,
    /// delivered.
    /// </summary>
    public class Dispatcher
    {
        /// <summary>
        /// This is the dispatcher's own record of each robot's cell, task and load, keyed by
        /// instance id. Only Move changes it; it is never read back from the observations.
        /// </summary>
        private readonly Dictionary<int, Robot> robots = new Dictionary<int, Robot>();
        /// <summary>
        /// These are tasks not yet handed to a robot, kept in arrival order and handed out first
        /// in, first out.
        /// </summary>
        private readonly List<JObject> free = new List<JObject>();
        public readonly Dictionary<int, JObject> Tasks = new Dictionary<int, JObject>();
        /// <summary>
        /// For each task id this holds {available, picked up, delivered} ticks; each stays 0 until
        /// Move sets it.
        /// </summary>
        public readonly Dictionary<int, int[]> Ticks = new Dictionary<int, int[]>();
        /// <summary>
        /// These are tasks that arrived after the init message, on any channel other than the
        /// environment channel.
        /// </summary>
        public readonly List<JObject> NewTasks = new List<JObject>();
        /// <summary>
        /// This counts the calls to Exchange. During call n it equals n, which is the tick Move
        /// records.
        /// </summary>
        public int Exchanges;
        public int Agents;

        public string Exchange(string line)
        {
            // The counter goes up before anything else. A task that arrives in call n is therefore
            // marked available at n - 1, and a pick-up made while answering call n is marked at
            // tick n.
            Exchanges++;
            var message = JObject.Parse(line);
            foreach (var channel in message["SideChannels"])
            {
                var text = JObject.Parse((string) channel["Message"]);
                // On the environment channel, instance ids are paired by position with
                // InitialNodes. The listed tasks are registered with their own ReleaseTime. Any
                // other channel is read as a single new task.
                if ((string) channel["ChannelId"] == Constants.ENV_SIDE_CHANNEL_ID)
                {
                    foreach (var (id, node) in text["InstanceIDs"].Values<int>().Zip(text["InitialNodes"]))
                        robots[id] = new Robot {Row = (int) node["GridPosition"]["Row"], Column = (int) node["GridPosition"]["Column"]};
                    foreach (var task in text["Tasks"]) Add((JObject) task, (int) task["ReleaseTime"]);
                }
                else
                {
                    NewTasks.Add((JObject) text["Task"]);
                    Add((JObject) text["Task"], Exchanges - 1);
                }
            }

            var assignments = new List<(int, int)>();
            // Where is evaluated lazily, robot by robot, so free.Count is checked again after each
            // assignment. With two idle robots and one free task, the first robot in dictionary
            // order gets the task and the second is skipped.
            foreach (var (id, robot) in robots.Where(robot => robot.Value.Task == null && free.Count > 0))
            {
                robot.Task = free[0];
                free.RemoveAt(0);
                assignments.Add(((int) robot.Task["TaskId"], id));
            }

            // This is the number of agents in the latest line. The run tests expect 1 for
            // centralized modes and 2 for decentralized ones.
            Agents = message["Agents"].Count();
            // Move is called once for each robot found in each agent's observations. Its state
            // changes are therefore made only while this answer is built.
            return Answer(line, Move, assignments.ToArray());
        }

        /// <summary>
        /// The answer to a line: the assignments on the task channel, and for each agent the order of
        /// each robot it observes.
        /// </summary>
        public static string Answer(string line, Func<int, int[]> order, params (int TaskId, int InstanceId)[] assignments) =>
            JsonConvert.SerializeObject(new
            {
                SideChannels = assignments.Select(assignment => new
                {
                    ChannelId = Constants.TASK_SIDE_CHANNEL_ID,
                    Message = JsonConvert.SerializeObject(new {assignment.TaskId, assignment.InstanceId})
                }),
                Actions = JObject.Parse(line)["Agents"].Select(agent => agent["Observations"].Values<int>()
                    .Chunk(Constants.OBSERVATION_SIZE).SelectMany(robot => order(robot[0])))
            });

        /// <summary>
        /// A repeated TaskId overwrites the entries in Tasks and Ticks but is appended to free a
        /// second time.
        /// </summary>
        private void Add(JObject task, int available)
        {
            free.Add(task);
            Tasks[(int) task["TaskId"]] = task;
            Ticks[(int) task["TaskId"]] = new[] {available, 0, 0};
        }

        /// <summary>
        /// Move advances a robot by at most one tile per call and returns its order {id, row,
        /// column, 0, pickUp, deliver}. The fourth value is an angle; MotionTests sets it to 90 to
        /// make a robot turn.
        /// </summary>
        private int[] Move(int id)
        {
            var robot = robots[id];
            int pickUp = 0, deliver = 0;
            if (robot.Task != null)
            {
                var target = robot.Task[robot.Loaded ? "Delivery" : "PickUp"];
                // Rows come first. A robot at (3, 1) heading for (1, 4) goes (2, 1), (1, 1), then
                // along columns to (1, 4).
                if (robot.Row != (int) target["Row"]) robot.Row += Math.Sign((int) target["Row"] - robot.Row);
                else if (robot.Column != (int) target["Column"]) robot.Column += Math.Sign((int) target["Column"] - robot.Column);
                // Arrival is checked after the step. The last tile and the pick-up or delivery
                // therefore share one tick, and a robot already on its target acts without moving.
                if (robot.Row == (int) target["Row"] && robot.Column == (int) target["Column"])
                {
                    // Index 1 is the pick-up tick and index 2 the delivery tick; the index is
                    // chosen before Loaded flips.
                    Ticks[(int) robot.Task["TaskId"]][robot.Loaded ? 2 : 1] = Exchanges;
                    (pickUp, deliver) = robot.Loaded ? (0, 1) : (1, 0);
                    robot.Loaded = !robot.Loaded;
                    // After a delivery the robot is idle again and can be given a free task in the
                    // next call.
                    if (!robot.Loaded) robot.Task = null;
                }
            }

            return new[] {id, robot.Row, robot.Column, 0, pickUp, deliver};
        }

        private class Robot
        {
            public int Row;
            public int Column;
            public JObject Task;
            public bool Loaded;
        }
    }
}
