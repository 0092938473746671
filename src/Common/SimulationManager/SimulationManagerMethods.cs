/*
 * Static helpers that drive a warehouse simulation whose state lives on an ISimulationManager.
 * SetUpWarehouse reads the input and config files, builds the color pool, the endpoint map, the
 * initial tasks and the robots, registers two side channels and sends a start message. Each agent
 * step then goes through OnActionReceived, which unpacks a flat discrete action buffer into
 * per-robot nodes and pick-up or delivery calls. Tasks move between a pool of free colors and the
 * currentTasks map through AddNewTask and RemoveTask, and every new task is pushed out over the
 * task channel. Errors end the run through OnError, and StopSimulation writes the statistics.
 */
using System;
using System.IO;
using System.Linq;
using Common.Robot;
using Common.Scripts;
using Common.SideChannels;
using Common.Warehouse;
using DefaultNamespace;
using Newtonsoft.Json;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using Unity.MLAgents.Sensors;
using Unity.MLAgents.SideChannels;
using UnityEngine;
using Random = System.Random;
using Task = Common.Scripts.Task;

namespace Common.SimulationManager
{
    public static class SimulationManagerMethods
    {
        /// <summary>
        /// sets up the warehouse by reading the input values and constructing the robots
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="simulationManager">simulation manager</param>
        /// <param name="robotPrefab">game object prefab of the model</param>
        /// <param name="isDecisionMaker">boolean indicating whether or not the robots are made by an ML agent or an expert
        /// system</param>
        public static void SetUpWarehouse<T>(ISimulationManager simulationManager, GameObject robotPrefab, bool isDecisionMaker) where T : IRobot
        {
            // Statistics is created before anything else because InitializeCurrentTasks registers
            // every initial task with it.
            SetUpStatistics(simulationManager);
            // When ReadInput fails, it calls OnError with onReadInput set, which nulls parameters;
            // the check below detects that.
            ReadInput(simulationManager);

            // Completely abort setup if something gone wrong
            if (simulationManager.parameters == null) return;

            // Order matters here: colors must exist before tasks take one, and endpoint positions
            // must exist before random tasks draw from them.
            CreateColors(simulationManager);
            SetUpEndPoints(simulationManager);
            InitializeCurrentTasks(simulationManager);

            // Side channels are registered after the robots and before StartSimulation, which
            // sends the start message over the environment channel.
            SetUpRobots<T>(simulationManager, robotPrefab);

            SetUpSideChannels(simulationManager);

            // Only when an ML agent makes the decisions are the observation and action sizes
            // scaled to the robot count.
            if (isDecisionMaker) SetUpBehaviorParameters(simulationManager);

            // Start the simulation
            StartSimulation(simulationManager);
        }

        /// <summary>
        /// Return the current node of a robot
        /// </summary>
        /// <param name="simulationManager">simulation manager</param>
        /// <param name="instanceID">ID of the robot</param>
        /// <returns>the current node of the robot</returns>
        public static Node GetCurrentNode(ISimulationManager simulationManager, int instanceID)
        {
            // Keys are Unity instance IDs, not robot indices; an unknown ID makes the dictionary
            // indexer throw KeyNotFoundException.
            return simulationManager.currentNodes[instanceID];
        }

        /// <summary>
        /// assign a task to a robot with a given ID
        /// </summary>
        /// <param name="simulationManager">simulation manager</param>
        /// <param name="task">task to assign</param>
        /// <param name="instanceID">Id of the robot to assign the task to</param>
        public static void AssignTask<T>(ISimulationManager simulationManager, Task task, int instanceID) where T : IRobot
        {
            // Looks up the robot by instance ID and hands the task to its T component.
            simulationManager.robotGameObjects[instanceID].GetComponent<T>().AssignTask(task);
        }

        /// <summary>
        /// Generates a new task, registers this new task and shares it with the agents.
        /// Nothing is added if there are no remaining tasks.
        /// </summary>
        public static void AddNewTask(ISimulationManager simulationManager)
        {
            // Both checks run before GetNewTask, so a full task set or an empty color pool throws
            // without consuming a task from the remaining list or advancing the random ID counter.
            if (simulationManager.currentTasks.Count == simulationManager.parameters.NumberOfTasks)
                throw new Exception("currentTasks is full");
            if (simulationManager.notAssignedColors.Count == 0)
                throw new Exception("no colors left");

            var task = GetNewTask(simulationManager);
            // No remaining tasks
            if (task == null)
                return;
            
            // Moves one color from the free pool to the assigned set. HashSet order is
            // unspecified, so which color is taken is arbitrary.
            var color = simulationManager.notAssignedColors.ElementAt(0);
            simulationManager.notAssignedColors.Remove(color);
            simulationManager.assignedColors.Add(color);

            simulationManager.currentTasks.Add(task, color);

            // Registers the task as available at the current time step; Statistics throws if this
            // TaskId was already registered.
            simulationManager.stats.TaskAvailable(task, simulationManager.timeStep);

            // Set the colors of the endpoints
            simulationManager.endPoints[task.PickUp].GetComponent<EndPoint>().SetAsPickUp(task);
            simulationManager.endPoints[task.Delivery].GetComponent<EndPoint>().SetAsDelivery(task);

            // Share the new task with the agents
            string message = JsonConvert.SerializeObject(new {Task = task});
            // The anonymous wrapper serializes as a JSON object with a single Task property.
            simulationManager.taskChannel.SendEnv(message);
            
            // Unlike the Add used during initialization, indexer assignment overwrites an existing
            // entry with the same TaskId.
            simulationManager.allTasks[task.TaskId] = task;
        }
        
        /// <summary>
        /// Reverses AddNewTask's bookkeeping: resets both endpoints, returns the task's color to
        /// the free pool and drops the task from currentTasks. The task stays in allTasks and in
        /// the statistics. Throws if the task is not current.
        /// </summary>
        public static void RemoveTask(ISimulationManager simulationManager, Task task)
        {
            if (!simulationManager.currentTasks.ContainsKey(task))
            {
                throw new Exception($"task {task} was not assigned and cannot be removed");
            }

            var color = simulationManager.currentTasks[task];

            simulationManager.endPoints[task.PickUp].GetComponent<EndPoint>().ResetColors();
            simulationManager.endPoints[task.Delivery].GetComponent<EndPoint>().ResetColors();

            simulationManager.assignedColors.Remove(color);
            simulationManager.notAssignedColors.Add(color);

            simulationManager.currentTasks.Remove(task);
        }

        /// <summary>
        /// Adds four values per robot, in dictionary order: instance ID, row, column and degrees.
        /// For example, 3 robots give 12 observations.
        /// </summary>
        public static void CollectObservations(ISimulationManager simulationManager, VectorSensor sensor)
        {
            foreach (var pair in simulationManager.currentNodes)
            {
                sensor.AddObservation(pair.Key);
                sensor.AddObservation(pair.Value.GridPosition.Row);
                sensor.AddObservation(pair.Value.GridPosition.Column);
                sensor.AddObservation(pair.Value.Degrees);
            }
        }

        /// <summary>
        /// Callback for replacing a robot's next node with the one choosen by the agent.
        /// Callback is triggered for every step in the environment.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="simulationManager">the simulation manager</param>
        /// <param name="actionBuffers"></param>
        public static void OnActionReceived<T>(ISimulationManager simulationManager, ActionBuffers actionBuffers) where T : IRobot
        {
            // The first step ends the waiting state. A failure there is reported, but the robot
            // updates below still run.
            if (simulationManager.simulationWaitingForFirstAction)
            {
                // Continue or hangup the simulation now we've received first actions
                try
                {
                    simulationManager.FirstActionReceived();
                }
                catch (Exception e)
                {
                    simulationManager.OnErrorDuringSimulation(e.Message);
                }
            }
            // Update all robots
            try
            {
                // An exception stops the loop at that robot; robots handled earlier keep their
                // updated nodes.
                for (var agentIx = 0; agentIx < simulationManager.parameters.NumberOfRobots; agentIx++)
                {
                    // Set the new node for the robot
                    var actions = actionBuffers.DiscreteActions.Skip(agentIx * Constants.ACTION_SIZE).Take(Constants.ACTION_SIZE).ToArray();
                    // Each robot owns a consecutive slice of ACTION_SIZE values; for index 2, the
                    // slice starts at 2 × ACTION_SIZE. Its first six entries are instance ID, row,
                    // column, degrees, pick-up flag and deliver flag.
                    var instanceId = actions[0];
                    var nrow = actions[1];
                    var ncol = actions[2];
                    var ndeg = actions[3];
                    var pickUp = actions[4];
                    var deliver = actions[5];
                    // The node is written for the instance ID the model sent, not for agentIx, so
                    // slice order need not follow robot creation order.
                    simulationManager.currentNodes[instanceId] = new Node(new Position(nrow, ncol), ndeg);

                    // Pick up
                    if (pickUp == 1)
                    {
                        // Only the exact value 1 triggers a pick-up, and any other value is
                        // ignored; the same holds for delivery below.
                        simulationManager.robotGameObjects[instanceId].GetComponent<T>().PickUp();
                    }

                    // Deliver
                    if (deliver == 1)
                    {
                        simulationManager.robotGameObjects[instanceId].GetComponent<T>().Deliver();
                    }
                }
            }
            catch (Exception e)
            {
                // Errors go to the manager's OnErrorDuringSimulation instead of propagating to the
                // ML-Agents caller.
                simulationManager.OnErrorDuringSimulation(e.Message);
            }
        }

        /// <summary>
        /// Start the simulation or hangup depending whether we're waiting on first decision
        /// </summary>
        public static void FirstActionReceived<T>(ISimulationManager simulationManager) where T : IRobot
        {
            // Once the simulation is done, the waiting flag and the message are left unchanged.
            if (simulationManager.simulationDone) return;
            // Clearing the flag makes OnActionReceived skip this call on later steps. The emptied
            // message also clears the text that CanvasScript shows each frame.
            simulationManager.simulationWaitingForFirstAction = false;
            // Remove info message
            simulationManager.errorMessageCanvas = "";
        }

        /// <summary>
        /// Read input files
        /// </summary>
        private static void ReadInput(ISimulationManager simulationManager)
        {
            // Reads the JSON file in the streaming assets folder, which names the config file, the
            // tasks file and the statistics directory.
            try
            {
                var contents = JsonConvert.DeserializeObject<InputOutput>(
                    File.ReadAllText(
                        Path.Combine(
                            Application.streamingAssetsPath,
                            Constants.INPUT_OUTPUT_FILE
                        )
                    )
                );
                contents.CheckValidityFromJson();
                simulationManager.warehouseConfigFile = contents.ConfigFile;
                simulationManager.tasksListFile = contents.TasksFile;
                simulationManager.statsDirectory = contents.StatsDirectory;

                // The online flag goes to the config reader along with the config path.
                var reader = new ConfigReader(simulationManager.warehouseConfigFile, simulationManager.online);
                simulationManager.parameters = reader.ReadJsonConfig();
                // With random tasks, no tasks file is read and remainingTasks stays unset;
                // GetNewTask never reads it in that mode.
                if (simulationManager.parameters.RandomTasks){
                    return;
                } 
                simulationManager.remainingTasks =
                    new ReadTasks(simulationManager.tasksListFile, simulationManager.parameters, simulationManager.online).ListOfTasks;
            }
            catch (Exception e)
            {
                // Any failure, whether from file access, JSON or the validity check, logs the
                // stack trace. It then nulls parameters through OnError, so SetUpWarehouse stops.
                Debug.Log(e.StackTrace);
                OnError(simulationManager,e.Message, true);
            }
        }

        /// <summary>
        /// method to display a collision message to the GUI
        /// </summary>
        public static void ShowCollisionMessage(ISimulationManager simulationManager)
        {
            // GUI.Box draws only when called from an OnGUI callback. Here it draws a 100 by 25
            // box, 50 pixels from the top-left corner.
            GUI.Box(new Rect(50, 50, 100, 25), "Collision!");
        }

        /// <summary>
        /// Setup robot representations
        /// </summary>
        private static void SetUpRobots<T>(ISimulationManager simulationManager, GameObject robotPrefab) where T : IRobot
        {
            // Fresh dictionaries, so calling this again discards earlier robot records.
            simulationManager.currentNodes = new System.Collections.Generic.Dictionary<int, Node>();
            simulationManager.robotGameObjects = new System.Collections.Generic.Dictionary<int, GameObject>();

            for (var i = 0; i < simulationManager.parameters.NumberOfRobots; i++)
            {
                GameObject robot = UnityEngine.Object.Instantiate(robotPrefab);
                var agent = robot.GetComponent<T>();

                // Each robot's T component receives a reference to the manager.
                agent.simulationManager = simulationManager;
                // Robots are keyed by their Unity instance ID, and InitialNodes[i] is bound by
                // creation order. The config must therefore list at least NumberOfRobots nodes.
                simulationManager.robotGameObjects.Add(robot.GetInstanceID(), robot);
                simulationManager.currentNodes.Add(robot.GetInstanceID(), simulationManager.parameters.InitialNodes[i]);
            }
        }

        /// <summary>
        /// Setup side channels to share info with model outside
        /// </summary>
        private static void SetUpSideChannels(ISimulationManager simulationManager)
        {
            // The environment channel only sends; the task channel also receives assignments.
            simulationManager.envChannel = new EnvSideChannel();
            SideChannelManager.RegisterSideChannel(simulationManager.envChannel);
            simulationManager.taskChannel = new TaskSideChannel();
            SideChannelManager.RegisterSideChannel(simulationManager.taskChannel);
            // Giving the task channel the manager is what lets incoming assignment messages reach
            // AssignTask.
            simulationManager.taskChannel.SimulationManager = simulationManager;
        }

        /// <summary>
        /// sets the size of the network depending on the number of robots
        /// </summary>
        private static void SetUpBehaviorParameters(ISimulationManager simulationManager)
        {
            // Reads BehaviorParameters from the manager's own GameObject. For example, 4 robots
            // give 4 × OBSERVATION_SIZE observations and 4 × ACTION_SIZE discrete branches.
            BehaviorParameters behaviorParameters = simulationManager.GetMonoBehaviour().GetComponent<BehaviorParameters>();
            behaviorParameters.BrainParameters.VectorObservationSize =
                simulationManager.parameters.NumberOfRobots * Constants.OBSERVATION_SIZE;
            behaviorParameters.BrainParameters.ActionSpec =
                ActionSpec.MakeDiscrete(new int[simulationManager.parameters.NumberOfRobots * Constants.ACTION_SIZE]);
        }

        /// <summary>
        /// sets up the statistics of the simulation.
        /// </summary>
        private static void SetUpStatistics(ISimulationManager simulationManager)
        {
            // Statistics keeps the manager so it can read parameters when saving.
            simulationManager.stats = new Statistics(simulationManager);
        }

        /// <summary>
        /// create an amount of R, G, B colors for plotting based on the number of tasks
        /// </summary>
        private static void CreateColors(ISimulationManager simulationManager)
        {
            // Draws random opaque RGB colors until NumberOfTasks distinct ones exist. The HashSet
            // absorbs duplicates and the four reserved map colors are rejected, so those draws
            // simply repeat. With zero tasks, the pool stays empty.
            simulationManager.notAssignedColors = new System.Collections.Generic.HashSet<Color>();
            System.Random random = new System.Random();
            while (simulationManager.notAssignedColors.Count < simulationManager.parameters.NumberOfTasks)
            {
                Color newColor = new Color((float) random.NextDouble(), (float) random.NextDouble(),
                    (float) random.NextDouble(), 1f);
                if (!newColor.Equals(Constants.COLOR_WALL) &&
                    !newColor.Equals(Constants.COLOR_TILE) &&
                    !newColor.Equals(Constants.COLOR_ENDPOINT) &&
                    !newColor.Equals(Constants.COLOR_PARKING))
                {
                    simulationManager.notAssignedColors.Add(newColor);
                }
            }
        }

        /// <summary>
        /// set up all the end points in a warehouse
        /// </summary>
        private static void SetUpEndPoints(ISimulationManager simulationManager)
        {
            // Records only positions here, each with a null GameObject; GetNewTask draws from
            // these keys. Matrix width is taken from row 0.
            simulationManager.endPoints = new System.Collections.Generic.Dictionary<Position, GameObject>();
            for (int i = 0; i < simulationManager.parameters.Matrix.Length; i++)
            {
                for (int j = 0; j < simulationManager.parameters.Matrix[0].Length; j++)
                {
                    if (simulationManager.parameters.Matrix[i][j] == Constants.CODE_ENDPOINT)
                    {
                        simulationManager.endPoints.Add(new Position(i, j), null);
                    }
                }
            }
        }

        private static void InitializeCurrentTasks(ISimulationManager simulationManager)
        {
            // Starts empty task, color and ID maps, then fills currentTasks until NumberOfTasks
            // tasks are current.
            simulationManager.currentTasks = new System.Collections.Generic.Dictionary<Task, Color>();
            simulationManager.assignedColors = new System.Collections.Generic.HashSet<Color>();
            simulationManager.allTasks = new System.Collections.Generic.Dictionary<int, Task>();

            while (simulationManager.currentTasks.Count < simulationManager.parameters.NumberOfTasks)
            {
                // Each task takes one color from the free pool, so CreateColors must already have
                // produced at least NumberOfTasks colors.
                var task = GetNewTask(simulationManager);
                var color = simulationManager.notAssignedColors.ElementAt(0);
                simulationManager.notAssignedColors.Remove(color);
                simulationManager.assignedColors.Add(color);
                simulationManager.currentTasks.Add(task, color);
                // Add throws on a duplicate TaskId.
                simulationManager.allTasks.Add(task.TaskId, task);
                // Initial tasks are recorded as available at their own ReleaseTime, not at the
                // current time step.
                simulationManager.stats.TaskAvailable(task, task.ReleaseTime);
            }
        }

        /// <summary>
        /// Generate a new task or read one from the file with tasks
        /// </summary>
        private static Task GetNewTask(ISimulationManager simulationManager)
        {
            // In random mode, pick-up and delivery are redrawn until neither is an endpoint of a
            // current task and they differ from each other. The loops end only if such free
            // endpoints exist.
            if (simulationManager.parameters.RandomTasks)
            {
                var rng = new Random();
                
                var randomPickUp = simulationManager.endPoints.Keys.ElementAt(rng.Next(0, simulationManager.endPoints.Count));
                while (simulationManager.currentTasks.Any(task => task.Key.HasEndPoint(randomPickUp)))
                {
                    randomPickUp = simulationManager.endPoints.Keys.ElementAt(rng.Next(0, simulationManager.endPoints.Count));
                }

                var randomDelivery = simulationManager.endPoints.Keys.ElementAt(rng.Next(0, simulationManager.endPoints.Count));
                while (simulationManager.currentTasks.Any(task => task.Key.HasEndPoint(randomDelivery)) || randomDelivery.Equals(randomPickUp))
                {
                    randomDelivery = simulationManager.endPoints.Keys.ElementAt(rng.Next(0, simulationManager.endPoints.Count));
                }
                // The postfix increment gives this task the current counter value, for example 5,
                // and leaves 6 for the next task.
                return new Task(randomPickUp, randomDelivery, 0, 1){TaskId = simulationManager.currentTaskID++};
            }
            
            // In file mode, an empty remaining list returns null. Otherwise the head is removed by
            // copying the rest, so [a, b, c] becomes [b, c] and a is returned.
            if (simulationManager.remainingTasks.Length == 0) return null;
            
            var task = simulationManager.remainingTasks[0];
            simulationManager.remainingTasks = simulationManager.remainingTasks.Skip(1).ToArray();
            return task;
        }

        private static void StartSimulation(ISimulationManager simulationManager)
        {
            // Stays true until FirstActionReceived runs on the first agent step.
            simulationManager.simulationWaitingForFirstAction = true;
            // The start message carries the grid, sizes, initial robot nodes, current tasks and
            // the instance IDs keyed in SetUpRobots. These IDs are the ones the action buffer must
            // carry in each robot's first slot.
            var initMessage = JsonConvert.SerializeObject(new {
                Matrix = simulationManager.parameters.Matrix,
                Rotation = simulationManager.parameters.Rotation,
                ActionSize = Constants.ACTION_SIZE,
                ObservationSize = Constants.OBSERVATION_SIZE,
                NumberOfRobots = simulationManager.parameters.NumberOfRobots,
                InitialNodes = simulationManager.parameters.InitialNodes,
                Tasks = simulationManager.currentTasks.Keys,
                NumberOfTasks = simulationManager.parameters.NumberOfTasks,
                InstanceIDs = simulationManager.robotGameObjects.Keys,
                RandomTasks = simulationManager.parameters.RandomTasks,
                PriorityImportance = simulationManager.parameters.PriorityImportance
            });
            // This waiting message stays on the canvas until FirstActionReceived clears it.
            simulationManager.errorMessageCanvas = Constants.WAITING_MESSAGE;

            // The stopwatch starts before the message is sent, so the recorded execution time
            // includes the wait for the first decision.
            simulationManager.stats.StartTime();
            simulationManager.envChannel.SendEnv(initMessage);
        }

        public static void StopSimulation(ISimulationManager simulationManager)
        {
            // End Simulation
            simulationManager.simulationDone = true;
            // The statistics file is written only if the input named a directory, and either the
            // path or the exception message is shown on the canvas. If no task was ever
            // registered, computing the maximum waiting time throws, and that message is what
            // appears.
            if (simulationManager.statsDirectory != null)
            {
                var path = Path.Combine(simulationManager.statsDirectory, Constants.STATS_FILE);
                try
                {
                    simulationManager.stats.SaveStatistics(path);
                    simulationManager.errorMessageCanvas = "statistics saved to " + path;
                }
                catch (Exception e)
                {
                    Debug.Log(e.StackTrace);
                    simulationManager.errorMessageCanvas = e.Message;
                }
            }
            else
            {
                simulationManager.errorMessageCanvas = "No statistics saved. No directory was provided.";
            }
        }

        /// <summary>
        /// With onReadInput, parameters are nulled so SetUpWarehouse aborts. Errors raised later
        /// keep parameters and only mark the run done and show the message.
        /// </summary>
        public static void OnError(ISimulationManager simulationManager, string message, bool onReadInput)
        {
            simulationManager.simulationDone = true;
            
            if(onReadInput) simulationManager.parameters = null;
            simulationManager.errorMessageCanvas = message;
        }
    }
}
