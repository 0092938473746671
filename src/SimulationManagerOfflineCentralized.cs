/*
 * Drives an offline run for centrally controlled robots, acting as a single ML-Agents agent that
 * requests one decision for the whole warehouse at a fixed simulated pace. Setup, observations,
 * action handling and task bookkeeping are done by the shared SimulationManagerMethods helpers,
 * which receive this object, whose properties hold the run's state. Every generic call uses
 * RobotOfflineCentralized, so the helpers work with the same robot type that Awake spawns.
 */
using System.Collections.Generic;
using Common.Robot;
using Common.Scripts;
using Common.SimulationManager;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;

public class SimulationManagerOfflineCentralized : Agent, ISimulationManager
{
    private int counter;
    public string warehouseConfigFile { get; set; }
    public string tasksListFile { get; set; }
    public string statsDirectory { get; set; }
    public string errorMessageCanvas { get; set; }
    
    public bool online => false;
    
    [SerializeField] private GameObject robotPrefab;

    public int timeStep { get; set; }
    public HashSet<Color> assignedColors { get; set; }
    public HashSet<Color> notAssignedColors { get; set; }
    public Dictionary<Position, GameObject> endPoints { get; set; }
    public Common.Warehouse.WarehouseParameters parameters { get; set; }
    public Dictionary<Task, Color> currentTasks { get; set; }
    public Task[] remainingTasks { get; set; }
    public int currentTaskID { get; set; }
    public Dictionary<int, Task> allTasks { get; set; }
    public Dictionary<int, Node> currentNodes { get; set; }
    public Dictionary<int, GameObject> robotGameObjects { get; set; }
    public bool collisions { get; set; }
    public bool simulationDone { get; set; }
    public bool simulationWaitingForFirstAction { get; set; }
    public Common.SideChannels.EnvSideChannel envChannel { get; set; }
    public Common.SideChannels.TaskSideChannel taskChannel { get; set; }
    public Common.Warehouse.Statistics stats { get; set; }

    // Called on initialisation
    void Awake()
    {
        // True is passed here, whereas both decentralized managers pass false.
        SimulationManagerMethods.SetUpWarehouse<RobotOfflineCentralized>(this, this.robotPrefab, true);
    }

    public MonoBehaviour GetMonoBehaviour()
    {
        return this;
    }
    
    public void FixedUpdate()
    {
        if (!simulationDone && !collisions)
        {
            // Each physics step adds 20 to the counter. When the total reaches TimeRobotPerTile
            // and the ML-Agents communicator is on, the manager stops the run if no current tasks
            // remain, or otherwise requests one decision. It then resets the counter and counts a
            // time step, including on the step that stops the run. With TimeRobotPerTile at 100,
            // this happens every fifth step.
            counter += 20;
            if (counter >= parameters.TimeRobotPerTile && Academy.Instance.IsCommunicatorOn)
            {
                if (currentTasks.Count == 0)
                {
                    SimulationManagerMethods.StopSimulation(this);
                }
                else
                {
                    RequestDecision();
                }
                counter = 0;
                timeStep++;
            }
        }
    }

    public override void CollectObservations(VectorSensor sensor)
    {
        SimulationManagerMethods.CollectObservations(this, sensor);
    }

    public override void OnActionReceived(ActionBuffers actionBuffers)
    {
        SimulationManagerMethods.OnActionReceived<RobotOfflineCentralized>(this, actionBuffers);
    }

    void OnGUI()
    {
        if (collisions)
        {
            // This message is drawn on every GUI pass for as long as collisions stays true.
            SimulationManagerMethods.ShowCollisionMessage(this);
        }
    }
    
    public Node GetCurrentNode(int instanceID)
    {
        return SimulationManagerMethods.GetCurrentNode(this, instanceID);
    }
    
    public void RemoveTask(Task task)
    {
        SimulationManagerMethods.RemoveTask(this, task);
    }
    
    public void AddNewTask()
    {
        SimulationManagerMethods.AddNewTask(this);
    }
    
    public void AssignTask(int taskID, int instanceID)
    {
        // An unknown id fails here with a message that names it before the shared helper is
        // called, for example taskID 7 when only ids 0 to 4 are known.
        if (!allTasks.ContainsKey(taskID))
        {
            throw new System.Exception($"taskID {taskID} does not coincide with a known task ID");
        }

        Task task = allTasks[taskID];
        SimulationManagerMethods.AssignTask<RobotOfflineCentralized>(this, task, instanceID);
    }
    
    public void FirstActionReceived()
    {
        SimulationManagerMethods.FirstActionReceived<RobotOfflineCentralized>(this);
    }

    public void OnErrorDuringSimulation(string message)
    {
        // False is passed as the last argument, as every manager in these files does.
        SimulationManagerMethods.OnError(this, message, false);
    }
}
