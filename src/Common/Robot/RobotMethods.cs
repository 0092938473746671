/*
 * Static helpers that drive a robot's scene object from the simulation manager's shared state,
 * usable by any IRobot implementation. At start a robot is scaled, placed and turned to match its
 * current grid node, and it gets a rigidbody and a trigger collider. On each physics step
 * UpdatePosition eases it toward the node stored under its instance ID. OnActionReceived decodes a
 * discrete action into a new target node and an optional pickup or delivery. Pickup and delivery
 * check the robot's node against its task, record statistics and recolour its cube and cross.
 * Exceptions raised while an action is handled are caught there and passed to the manager's error
 * handler.
 */
using Common.Scripts;
using Common.SimulationManager;
using DefaultNamespace;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;
using System;
using System.Linq;
using Common.Warehouse;

namespace Common.Robot
{
    public static class RobotMethods
    {
        public static void InitializeRobotAtStart(IRobot robot)
        {
            var monoBehaviourRobot = robot.GetMonoBehaviour();

            // With a tile size of 2 and a robot scale of 0.5, each side of the robot is 1.
            monoBehaviourRobot.transform.localScale = Constants.SIZE_TILE * Constants.SCALE_ROBOT * Vector3.one;
            // Grid row maps to world x and column to world z, each times the tile size, so node
            // (3, 5) with tile size 2 lands at x 6, z 10. The y value adds half the scaled height
            // to the floating offset.
            monoBehaviourRobot.transform.localPosition = new Vector3(
                robot.simulationManager.GetCurrentNode(monoBehaviourRobot.gameObject.GetInstanceID()).GridPosition.Row *
                Constants.SIZE_TILE,
                monoBehaviourRobot.transform.localScale.y / 2 + Constants.Y_ROBOT_FLOATING,
                robot.simulationManager.GetCurrentNode(monoBehaviourRobot.gameObject.GetInstanceID()).GridPosition.Column *
                Constants.SIZE_TILE);
            // Yaw comes from the node's Degrees, while pitch and roll stay zero.
            monoBehaviourRobot.transform.eulerAngles = new Vector3(0f,
                robot.simulationManager.GetCurrentNode(monoBehaviourRobot.gameObject.GetInstanceID()).Degrees, 0f);
            // Unity reports trigger contacts only when one side has a rigidbody. Gravity is off so
            // the robot does not fall, and Floor gives the walls trigger colliders.
            monoBehaviourRobot.gameObject.AddComponent<Rigidbody>();
            monoBehaviourRobot.gameObject.GetComponent<Rigidbody>().useGravity = false;
            monoBehaviourRobot.gameObject.GetComponent<Rigidbody>().isKinematic = false;
            monoBehaviourRobot.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            // The cross marks a picked-up task, so it starts hidden.
            DeactivateCross(robot);
        }
        
        
        /// <summary>
        /// Step sizes use fixedDeltaTime, so they assume one call per physics step.
        /// </summary>
        public static void UpdatePosition(IRobot robot)
        {
            var monoBehaviourRobot = robot.GetMonoBehaviour();
            
            
            // The collisions flag is shared on the manager, so once any robot sets it, every robot
            // stops moving; nothing here clears it.
            if (!robot.simulationManager.collisions)
            {
                // Speed is one tile per TimeRobotPerTile milliseconds. With tile size 1, a 0.02 s
                // step and 500 ms per tile, each step moves 0.04 units, so crossing a tile takes
                // 25 steps.
                float movingStep = (Constants.SIZE_TILE * Time.fixedDeltaTime) /
                    (robot.simulationManager.parameters.TimeRobotPerTile / 1000f);
                // A full Rotation takes the same time as one tile. With Rotation 90 and the same
                // numbers, each step turns 3.6 degrees.
                float rotationStep = (robot.simulationManager.parameters.Rotation * Time.fixedDeltaTime) / (robot.simulationManager.parameters.TimeRobotPerTile / 1000f);
                // MoveTowards never overshoots, so the robot ends exactly on the node's centre and
                // keeps its height.
                monoBehaviourRobot.transform.localPosition = Vector3.MoveTowards(monoBehaviourRobot.transform.localPosition, new Vector3(
                        robot.simulationManager.GetCurrentNode(monoBehaviourRobot.gameObject.GetInstanceID()).GridPosition.Row *
                        Constants.SIZE_TILE, 
                        monoBehaviourRobot.transform.localPosition.y,
                        robot.simulationManager.GetCurrentNode(monoBehaviourRobot.gameObject.GetInstanceID()).GridPosition.Column *
                        Constants.SIZE_TILE), movingStep);
                monoBehaviourRobot.transform.rotation = Quaternion.RotateTowards (monoBehaviourRobot.transform.rotation,  
                        Quaternion.Euler(0f,
                            robot.simulationManager.GetCurrentNode(monoBehaviourRobot.gameObject.GetInstanceID()).Degrees, 0f),
                        rotationStep);
            }
            
        }
       
        
        /// <summary>
        /// Adds four values in a fixed order: instance ID, row, column, degrees. The consumer must
        /// read them in this order.
        /// </summary>
        public static void CollectObservations(IRobot robot, VectorSensor sensor)
        {
            var monoBehaviourRobot = robot.GetMonoBehaviour();
            
            sensor.AddObservation(monoBehaviourRobot.gameObject.GetInstanceID());
            var currentNode = robot.simulationManager.GetCurrentNode(monoBehaviourRobot.gameObject.GetInstanceID());
            sensor.AddObservation(currentNode.GridPosition.Row);
            sensor.AddObservation(currentNode.GridPosition.Column);
            sensor.AddObservation(currentNode.Degrees);
        }

        /// <summary>
        /// The action must hold six discrete values: instance ID, row, column, degrees, pickup flag
        /// and deliver flag. The node is stored under the ID taken from the action, while PickUp
        /// and Deliver check the entry under this robot's own ID.
        /// </summary>
        public static void OnActionReceived(IRobot robot, ActionBuffers actionBuffers, Color defaultColor)
        {
            //signal to the environment side channel that the simulation started and an action was received
            if (robot.simulationManager.simulationWaitingForFirstAction)
            {
                // If this notification fails, the error is reported, but the action below is still
                // applied.
                try
                {
                    robot.simulationManager.FirstActionReceived();
                }
                catch (Exception e)
                {
                    robot.simulationManager.OnErrorDuringSimulation(e.Message);
                }
            }

            // An action shorter than six values, a pickup or delivery with no assigned task, or a
            // position mismatch all end up in the error handler with the exception's message.
            try
            {
                //actions
                var actionArr = actionBuffers.DiscreteActions.ToArray();
                var robotInstanceId = actionArr[0];
                var row = actionArr[1];
                var column = actionArr[2];
                var deg = actionArr[3];
                var pickup = actionArr[4];
                var deliver = actionArr[5];
                
                // This only sets the target; UpdatePosition moves the model there over later
                // steps. Pickup and delivery compare against this new node, so they can succeed on
                // the same action that moves the robot onto the endpoint.
                robot.simulationManager.currentNodes[robotInstanceId] = new Common.Scripts.Node(new Position(row, column), deg);
                // Only the value 1 triggers an effect. If both flags are set, pickup runs before
                // delivery.
                if (pickup == 1)
                {
                    PickUp(robot);
                }

                if (deliver == 1)
                {
                    Deliver(robot, defaultColor);
                }
            }
            catch (Exception e)
            {
                robot.simulationManager.OnErrorDuringSimulation(e.Message);
            }
        }
        
        /// <summary>
        /// Sets the shared flag that halts the movement of all robots in UpdatePosition.
        /// </summary>
        public static void CollisionEvent(IRobot robot)
        {
            robot.simulationManager.collisions = true;
        }

        /// <summary>
        /// The task must already be a key in currentTasks, or the colour lookup throws
        /// KeyNotFoundException.
        /// </summary>
        public static void AssignTask(IRobot robot, Task task)
        {
            var monoBehaviourRobot = robot.GetMonoBehaviour();
            
            robot.assignedTask = task;
            monoBehaviourRobot.transform.Find(Constants.ROBOT_AGENT).Find(Constants.ROBOT_AGENTCUBE_BLUE).
                GetComponent<Renderer>().material.color = robot.simulationManager.currentTasks[task];
        }

        /// <summary>
        /// Clears the task, restores the default colour and hides the cross, undoing AssignTask and
        /// PickUp.
        /// </summary>
        private static void RemoveTask(IRobot robot, Color defaultColor)
        {
            var monoBehaviourRobot = robot.GetMonoBehaviour();
            
            robot.assignedTask = null;
            monoBehaviourRobot.transform.Find(Constants.ROBOT_AGENT).Find(Constants.ROBOT_AGENTCUBE_BLUE).
                GetComponent<Renderer>().material.color = defaultColor;
            DeactivateCross(robot);
        }

        public static void PickUp(IRobot robot)
        {
            var monoBehaviourRobot = robot.GetMonoBehaviour();
            
            // Position compares by row and column, so a separate instance at the same cell
            // matches. A null assignedTask throws here.
            if (!robot.assignedTask.PickUp.Equals(robot.simulationManager.currentNodes[monoBehaviourRobot.gameObject.GetInstanceID()].GridPosition))
            {
                throw new Exception($"robot {monoBehaviourRobot.gameObject.GetInstanceID()} " +
                                    $"at location {robot.simulationManager.currentNodes[monoBehaviourRobot.gameObject.GetInstanceID()].GridPosition} received pickup action " +
                                    $"but its pickup location is {robot.assignedTask.PickUp}");
            }

            // The cross is drawn in the colour GetNegativeColor derives from the task colour, and
            // the statistic records the manager's current timeStep.
            ActivateCross(robot, robot.assignedTask);
            // Report that the robot picked up the assigned task
            robot.simulationManager.stats.TaskPickedUp(robot.assignedTask, robot.simulationManager.timeStep);
        }

        public static void Deliver(IRobot robot, Color defaultColor)
        {
            var monoBehaviourRobot = robot.GetMonoBehaviour();
            
            if (!robot.assignedTask.Delivery.Equals(robot.simulationManager.currentNodes[monoBehaviourRobot.gameObject.GetInstanceID()].GridPosition))
            {
                throw new Exception($"robot {monoBehaviourRobot.gameObject.GetInstanceID()} " +
                                    $"at location {robot.simulationManager.currentNodes[monoBehaviourRobot.gameObject.GetInstanceID()].GridPosition} received deliver action " +
                                    $"but its deliver location is {robot.assignedTask.Delivery}");
            }

            // Kept because RemoveTask below sets assignedTask to null before the manager removes
            // the task.
            var deliveredTask = robot.assignedTask;
            // Report that the robot delivered the assigned task
            robot.simulationManager.stats.TaskDelivered(robot.assignedTask, robot.simulationManager.timeStep);
            // Stats are recorded before the task is cleared; after that the manager drops the task
            // and adds a new one.
            RemoveTask(robot, defaultColor);
            robot.simulationManager.RemoveTask(deliveredTask);
            robot.simulationManager.AddNewTask();
        }

        /// <summary>
        /// Child names come from Constants and must match the prefab's hierarchy, or Find returns
        /// null and the call throws.
        /// </summary>
        private static void DeactivateCross(IRobot robot)
        {
            var monoBehaviourRobot = robot.GetMonoBehaviour();
            
            monoBehaviourRobot.transform.Find(Constants.ROBOT_AGENT).Find(Constants.ROBOT_AGENTCUBE_BLUE).
                Find(Constants.ROBOT_CROSS_PART_1).gameObject.SetActive(false);
            monoBehaviourRobot.transform.Find(Constants.ROBOT_AGENT).Find(Constants.ROBOT_AGENTCUBE_BLUE).
                Find(Constants.ROBOT_CROSS_PART_2).gameObject.SetActive(false);
        }
        
        private static void ActivateCross(IRobot robot, Task assignedTask)
        {
            var monoBehaviourRobot = robot.GetMonoBehaviour();
            
            monoBehaviourRobot.transform.Find(Constants.ROBOT_AGENT).Find(Constants.ROBOT_AGENTCUBE_BLUE).
                Find(Constants.ROBOT_CROSS_PART_1).gameObject.SetActive(true);
            monoBehaviourRobot.transform.Find(Constants.ROBOT_AGENT).Find(Constants.ROBOT_AGENTCUBE_BLUE).
                Find(Constants.ROBOT_CROSS_PART_2).gameObject.SetActive(true);

            // assignedTask must be a key in currentTasks, or this lookup throws.
            var color = robot.simulationManager.currentTasks[assignedTask].GetNegativeColor();
            monoBehaviourRobot.transform.Find(Constants.ROBOT_AGENT).Find(Constants.ROBOT_AGENTCUBE_BLUE).
                Find(Constants.ROBOT_CROSS_PART_1).GetComponent<Renderer>().material.color = color;
            monoBehaviourRobot.transform.Find(Constants.ROBOT_AGENT).Find(Constants.ROBOT_AGENTCUBE_BLUE).
                Find(Constants.ROBOT_CROSS_PART_2).GetComponent<Renderer>().material.color = color;
        }
    }
}
