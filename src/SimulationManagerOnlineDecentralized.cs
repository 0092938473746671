/*
 * Drives an online run for robots that decide for themselves. This plain MonoBehaviour requests no
 * decisions; it only advances the time step and ends the run once no tasks remain, while each
 * RobotOnlineDecentralized robot asks for its own actions. Setup and task bookkeeping go through
 * the shared SimulationManagerMethods helpers, which receive this object, whose properties hold
 * the run's state.
 */
using System.Collections.Generic;
using Common.Robot;
using Common.Scripts;
using Common.SimulationManager;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;

public class SimulationManagerOnlineDecentralized : MonoBehaviour, ISimulationManager
{
    private int counter;
    public string warehouseConfigFile { get; set; }
    public string tasksListFile { get; set; }
    public string statsDirectory { get; set; }
    public bool online => true;
    public string errorMessageCanvas { get; set; }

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
        // False is passed here, whereas both centralized managers pass true.
        SimulationManagerMethods.SetUpWarehouse<RobotOnlineDecentralized>(this, this.robotPrefab, false);
    }

    public void FixedUpdate()
    {
        if (!simulationDone && !collisions)
        {
            // Each physics step adds 20 to the counter. Once the total reaches TimeRobotPerTile,
            // the run stops if no current tasks remain, the counter resets and the time step
            // advances. Unlike the centralized managers, this does not wait for the communicator,
            // so the time step also advances while it is off.
            counter += 20;
            if (counter >= parameters.TimeRobotPerTile)
            {
                if (currentTasks.Count == 0)
                {
                    SimulationManagerMethods.StopSimulation(this);
                }
                counter = 0;
                timeStep++;
            }
        }
    }
    
    public MonoBehaviour GetMonoBehaviour()
    {
        return this;
    }

    public void OnGUI()
    {
        if (collisions)
        {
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
        SimulationManagerMethods.AssignTask<RobotOnlineDecentralized>(this, task, instanceID);
    }
    
    public void FirstActionReceived()
    {
        SimulationManagerMethods.FirstActionReceived<RobotOnlineDecentralized>(this);
    }

    public void OnErrorDuringSimulation(string message)
    {
        // False is passed as the last argument, as every manager in these files does.
        SimulationManagerMethods.OnError(this, message, false);
    }
}
