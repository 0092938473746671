/*
 * Builds one mode's warehouse scene in code and drives Unity's messages by hand. Load wipes the
 * previous scene and Academy, creates robot, tile and end point as inactive prefabs, wires them by
 * reflection into the manager, floor and canvas scripts, and only then activates those roots so
 * each Awake sees its fields set. Run repeats Step until Running turns false.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Common.Scripts;
using Common.SimulationManager;
using DefaultNamespace;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace WarehouseExample
{
    /// <summary>
    /// The host's part of the warehouse scene: builds the objects of a mode's scene and sets their
    /// serialized fields while they are inactive, as Unity's loader does, then runs Unity's loop.
    /// </summary>
    public class Scene
    {
        /// <summary>
        /// Mode name to its manager and robot script types; Program also lists the keys as the
        /// accepted modes.
        /// </summary>
        public static readonly Dictionary<string, (Type Manager, Type Robot)> Modes = new Dictionary<string, (Type, Type)>
        {
            ["OfflineCentralized"] = (typeof(SimulationManagerOfflineCentralized), typeof(RobotOfflineCentralized)),
            ["OfflineDecentralized"] = (typeof(SimulationManagerOfflineDecentralized), typeof(RobotOfflineDecentralized)),
            ["OnlineCentralized"] = (typeof(SimulationManagerOnlineCentralized), typeof(RobotOnlineCentralized)),
            ["OnlineDecentralized"] = (typeof(SimulationManagerOnlineDecentralized), typeof(RobotOnlineDecentralized))
        };

        /// <summary>
        /// Objects already sent Start, so each gets it once, in the first Step that finds it
        /// active.
        /// </summary>
        private readonly HashSet<GameObject> started = new HashSet<GameObject>();

        public ISimulationManager Manager { get; private set; }
        public Text Canvas { get; private set; }

        /// <summary>
        /// Turns false when the manager reports done or a collision, or after the Academy dropped
        /// the communicator on a null reply.
        /// </summary>
        public bool Running => !Manager.simulationDone && !Manager.collisions && Academy.Instance.IsCommunicatorOn;

        /// <summary>
        /// Replaces the loaded scene, if any, with the scene of the mode.
        /// </summary>
        public static Scene Load(string mode)
        {
            // Includes inactive objects, so the prefabs of a previous Load are removed too.
            foreach (var gameObject in Object.FindObjectsOfType<GameObject>(true)) Object.Destroy(gameObject);
            // This also nulls the communicator, so the caller sets it after Load, as Program does.
            Academy.Instance.Dispose();
            var (managerType, robotType) = Modes[mode];

            // Never activated here, only handed to the manager as robotPrefab, so its scripts get
            // no Awake or OnEnable.
            var robot = Inactive("Robot");
            var idleColor = new Material {color = new Color(0.2f, 0.4f, 0.9f)};
            Set(robot.AddComponent(robotType), "idleColor", idleColor);
            var brain = robot.AddComponent<BehaviorParameters>().BrainParameters;
            if (typeof(Agent).IsAssignableFrom(robotType))
            {
                brain.VectorObservationSize = Constants.OBSERVATION_SIZE;
                // Only the array's length matters here, as the number of branches; the Academy
                // sizes a zero-filled action by it when a reply has none for the agent.
                brain.ActionSpec = ActionSpec.MakeDiscrete(new int[Constants.ACTION_SIZE]);
            }
            var cube = Child(Child(robot, Constants.ROBOT_AGENT), Constants.ROBOT_AGENTCUBE_BLUE);
            cube.AddComponent<MeshRenderer>().sharedMaterial = idleColor;
            Child(cube, Constants.ROBOT_CROSS_PART_1).AddComponent<MeshRenderer>();
            Child(cube, Constants.ROBOT_CROSS_PART_2).AddComponent<MeshRenderer>();

            var tile = Inactive("Tile");
            tile.AddComponent<MeshRenderer>();
            tile.AddComponent<BoxCollider>();
            var endPoint = Inactive("EndPoint");
            endPoint.AddComponent<MeshRenderer>();
            endPoint.AddComponent<BoxCollider>();
            endPoint.AddComponent<EndPoint>();
            Child(endPoint, Constants.ENDPOINT_CROSS_PART_1).AddComponent<MeshRenderer>();
            Child(endPoint, Constants.ENDPOINT_CROSS_PART_2).AddComponent<MeshRenderer>();
            var text = Child(endPoint, Constants.ENDPOINT_TEXT);
            text.AddComponent<TextMesh>();
            text.AddComponent<MeshRenderer>();

            var manager = Inactive("SimulationManager");
            var simulationManager = manager.AddComponent(managerType);
            Set(simulationManager, "robotPrefab", robot);
            manager.AddComponent<BehaviorParameters>();

            var camera = Inactive("Main Camera");
            camera.AddComponent<Camera>();
            camera.AddComponent<CameraMoveScript>();

            var floor = Inactive("Floor");
            var floorScript = floor.AddComponent<Floor>();
            Set(floorScript, "tileWallPrefab", tile);
            Set(floorScript, "endPointPrefab", endPoint);
            Set(floorScript, "mainCamera", camera.GetComponent<Camera>());
            Set(floorScript, "SimulationController", simulationManager);

            var canvas = Inactive("Text");
            canvas.AddComponent<Text>();
            Set(canvas.AddComponent<CanvasScript>(), "SimulationController", simulationManager);

            // Awake and OnEnable run in this order, manager first, and only after every field
            // above is set.
            foreach (var root in new[] {manager, camera, floor, canvas}) root.SetActive(true);
            // Throws InvalidCastException if the mode's manager does not implement
            // ISimulationManager.
            return new Scene {Manager = (ISimulationManager) simulationManager, Canvas = canvas.GetComponent<Text>()};
        }

        /// <summary>
        /// Runs fixed steps until the run is done, a collision froze it or the algorithm closed.
        /// </summary>
        public void Run()
        {
            // At least one step runs even if Running is false from the start.
            do Step();
            while (Running);
        }

        /// <summary>
        /// One fixed step of Unity's loop, rendered as one frame.
        /// </summary>
        public void Step()
        {
            foreach (var gameObject in Object.FindObjectsOfType<GameObject>())
                if (started.Add(gameObject)) gameObject.SendMessage("Start");
            Send("FixedUpdate");
            // Triggers see the positions FixedUpdate left, and decisions requested so far are
            // exchanged before Update.
            Physics.Simulate(Time.fixedDeltaTime);
            Academy.Instance.EnvironmentStep();
            Send("Update");
            // Clearing first leaves only the last frame's boxes for Program to print.
            GUI.screen.Clear();
            Send("OnGUI");
        }

        private static void Send(string message)
        {
            // Reaches only objects active when the send starts; ones created meanwhile wait for
            // the next message.
            foreach (var gameObject in Object.FindObjectsOfType<GameObject>()) gameObject.SendMessage(message);
        }

        private static GameObject Inactive(string name)
        {
            var gameObject = new GameObject(name);
            gameObject.SetActive(false);
            return gameObject;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child;
        }

        private static void Set(Component component, string field, object value)
        {
            // A private field declared in a base class is not found here: GetField returns null
            // and SetValue throws NullReferenceException.
            component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SetValue(component, value);
        }
    }
}
