/*
 * A plain MonoBehaviour robot that hands its Unity callbacks, and the task calls made by a central
 * algorithm, to the shared RobotMethods helpers, passing itself so they act on its state.
 */
using Common.Robot;
using Common.Scripts;
using Common.SimulationManager;
using UnityEngine;

public class RobotOfflineCentralized : MonoBehaviour, IRobot
{
    [SerializeField] private Material idleColor;
    
    public ISimulationManager simulationManager { get; set; }
    public Task assignedTask { get; set; }
    
    private void Start()
    {
        RobotMethods.InitializeRobotAtStart(this);
    }

    private void FixedUpdate()
    {
        RobotMethods.UpdatePosition(this);
    }
    
    public MonoBehaviour GetMonoBehaviour()
    {
        return this;
    }

    private void OnTriggerEnter(Collider other)
    {
        RobotMethods.CollisionEvent(this);
    }

    // exposed methods for centralized algorithms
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
        // The colour is read from the serialized idleColor material, which must be assigned in the
        // inspector.
        RobotMethods.Deliver(this, idleColor.color);
    }
}
