/*
 * An ML-Agents robot for online runs that requests its own decisions at a fixed simulated pace and
 * hands observation, action and task handling to the shared RobotMethods helpers, passing itself
 * as their state.
 */
using Common.Robot;
using Common.Scripts;
using Common.SimulationManager;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;

public class RobotOnlineDecentralized : Agent, IRobot
{
    private int counter;
    [SerializeField] private Material idleColor;
    
    public ISimulationManager simulationManager { get; set; }
    public Task assignedTask { get; set; }
    
    private void Start()
    {
        RobotMethods.InitializeRobotAtStart(this);
    }

    private void FixedUpdate()
    {
        if (!simulationManager.simulationDone && !simulationManager.collisions)
        {
            // The counter grows by 20 on each physics step, and a decision is requested once it
            // reaches TimeRobotPerTile, which is every fifth step when that value is 100. It
            // resets only when a decision is requested, so it keeps growing while the communicator
            // is off.
            counter += 20;
            if (counter >= simulationManager.parameters.TimeRobotPerTile &&
                Academy.Instance.IsCommunicatorOn)
            {
                RequestDecision();
                counter = 0;
            }
        }

        // Movement is still updated on every step, even after the run ends or a collision stops
        // decisions.
        RobotMethods.UpdatePosition(this);
    }
    
    public MonoBehaviour GetMonoBehaviour()
    {
        return this;
    }

    public override void CollectObservations(VectorSensor sensor)
    {
        RobotMethods.CollectObservations(this, sensor);
    }

    public override void OnActionReceived(ActionBuffers actionBuffers)
    {
        RobotMethods.OnActionReceived(this, actionBuffers, idleColor.color);
    }

    private void OnTriggerEnter(Collider other)
    {
        RobotMethods.CollisionEvent(this);
    }
    
    // exposed methods for decentralized algorithms
    public void AssignTask(Task task)
    {
        RobotMethods.AssignTask(this, task);
    }

    public void PickUp()
    {
        RobotMethods.PickUp(this);
    }

    public void Deliver()
    {
        RobotMethods.Deliver(this, idleColor.color);
    }
}
