/*
 * Contract a robot component implements so the shared static helpers can reach its scene object,
 * its simulation manager and its assigned task.
 */
using Common.Scripts;
using Common.SimulationManager;
using UnityEngine;

namespace Common.Robot
{
    public interface IRobot
    {
        public ISimulationManager simulationManager
        {
            get;
            set;
        }

        public Task assignedTask
        {
            get;
            set;
        }

        public MonoBehaviour GetMonoBehaviour();

        public void AssignTask(Task task);

        public void PickUp();
        
        public void Deliver();

    }
}
