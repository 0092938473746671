/*
 * Shared simulation state and callbacks used by the robots, the floor and the endpoints. Robot
 * poses in currentNodes are keyed by GameObject instance ID, endpoint tiles are keyed by Position,
 * and currentTasks maps each live task to its display colour. Task keys compare by TaskId only.
 */
using Common.Scripts;
using Common.Warehouse;
using Common.SideChannels;
using DefaultNamespace;
using UnityEngine;
using System.Collections.Generic;

namespace Common.SimulationManager
{
    public interface ISimulationManager
    {
         WarehouseParameters parameters { get; set;}
         bool online { get;}
         int timeStep { get; set; }
         string warehouseConfigFile { get; set;}
         string tasksListFile { get; set;}
         string statsDirectory { get; set;}
         string errorMessageCanvas { get; set;}
         HashSet<Color> assignedColors { get; set;}
         HashSet<Color> notAssignedColors { get; set;}
         Dictionary<Position, GameObject> endPoints { get; set;}
         Dictionary<Task, Color> currentTasks { get; set;}
         Task[] remainingTasks { get; set;}
         int currentTaskID { get; set;}
         Dictionary<int, Task> allTasks { get; set; }
         Dictionary<int, Common.Scripts.Node> currentNodes { get; set;}
         Dictionary<int, GameObject> robotGameObjects { get; set;}
         /// <summary>
         /// Any robot's collision sets this, and while it is true UpdatePosition moves no robot.
         /// </summary>
         bool collisions { get; set;}
         bool simulationDone { get; set;}
         /// <summary>
         /// OnActionReceived checks this on every action and calls FirstActionReceived while it
         /// remains true.
         /// </summary>
         bool simulationWaitingForFirstAction { get; set; }
         EnvSideChannel envChannel { get; set;}
         TaskSideChannel taskChannel { get; set;}
         Statistics stats { get; set; }


         Common.Scripts.Node GetCurrentNode(int instanceID);

         void RemoveTask(Task task);

         void AddNewTask();

         void AssignTask(int taskID, int instanceID);

         MonoBehaviour GetMonoBehaviour();

         void FirstActionReceived();

         void OnErrorDuringSimulation(string message);
    }
}
