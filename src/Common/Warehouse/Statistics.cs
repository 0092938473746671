using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Common.Scripts;
using Common.SimulationManager;
using Newtonsoft.Json;

namespace Common.Warehouse
{
    /// <summary>
    /// Collects per-task timesteps keyed by TaskId, plus wall-clock time, and writes them out as
    /// JSON.
    /// </summary>
    public class Statistics
    {
        private readonly Dictionary<int, TaskTimeSteps> taskTimeSteps = new Dictionary<int, TaskTimeSteps>();
        private readonly Dictionary<int, int> taskPriorities = new Dictionary<int, int>();
        private readonly Stopwatch stopwatch = new Stopwatch();
        private ISimulationManager SimulationManager;

        public Statistics(ISimulationManager simulationManager)
        {
            SimulationManager = simulationManager;
        }


        /// <summary>
        /// Save the statistics to a json file.
        /// </summary>
        /// <param name="path">The path to file the statistics</param>
        public void SaveStatistics(string path)
        {
            // Max and Average throw InvalidOperationException when no task was ever registered, so
            // the whole save fails.
            var waitingTimes = ComputeWaitingTimes();
            File.WriteAllText(path, JsonConvert.SerializeObject(new
            {
                NumberOfRobots = SimulationManager.parameters.NumberOfRobots,
                PriorityImportance = SimulationManager.parameters.PriorityImportance,
                ExecutionTime = stopwatch.Elapsed.TotalMilliseconds,
                Makespan = ComputeMakespan(),
                MaxWaitingTime = waitingTimes.Max(),
                AvgWaitingTime = waitingTimes.Average(),
                TotalWaitingTime = waitingTimes.Sum(),
                TaskTimesteps = taskTimeSteps,
                TaskPriorities = taskPriorities
            }, Formatting.Indented));
        }
        
        /// <summary>
        /// Measures real elapsed time, reported as ExecutionTime, separate from simulation
        /// timesteps.
        /// </summary>
        public void StartTime() {stopwatch.Start();}

        public void StopTime() {stopwatch.Stop();}
        
        /// <summary>
        /// Add a task to the registered tasks in the statistics. This task registers that the task is available at the
        /// moment and can thus be assigned to a robot.
        /// </summary>
        /// <param name="task">The task that is registered</param>
        /// <param name="timeStep">The time step at which the task became available</param>
        public void TaskAvailable(Scripts.Task task, int timeStep)
        {
            // Each TaskId may be registered once. A second registration throws instead of
            // resetting its times.
            if (taskTimeSteps.ContainsKey(task.TaskId))
            {
                throw new Exception($"task with id {task.TaskId} is already available");
            }
            taskTimeSteps.Add(task.TaskId, new TaskTimeSteps(timeStep));
        }

        /// <summary>
        /// Register that a task has been picked up at a certain timestep.
        /// </summary>
        /// <param name="task">the task that has been picked up</param>
        /// <param name="timeStep">the timestep at which the task has been picked up</param>
        public void TaskPickedUp(Scripts.Task task, int timeStep)
        {
            if (!taskTimeSteps.ContainsKey(task.TaskId))
            {
                throw new Exception($"task with id {task.TaskId} is not available");
            }
            taskTimeSteps[task.TaskId].PickedUp = timeStep;
        }

        /// <summary>
        /// Register that a task has been delivered at a certain timestep.
        /// </summary>
        /// <param name="task">the task that was delivered</param>
        /// <param name="timeStep">the timestep at which the task has been delivered</param>
        public void TaskDelivered(Scripts.Task task, int timeStep)
        {
            if (!taskTimeSteps.ContainsKey(task.TaskId))
            {
                throw new ArgumentException($"task with id {task.TaskId} is not available");
            }
            taskTimeSteps[task.TaskId].Delivered = timeStep;
            // Priorities are recorded only on delivery, so TaskPriorities lists delivered tasks
            // only.
            taskPriorities[task.TaskId] = task.Priority;
        }

        /// <summary>
        /// Compute the makespan (i.e. the timestep at which the last task has been completed).
        /// </summary>
        /// <returns> The makespan</returns>
        private int ComputeMakespan()
        {
            // This is the latest delivery step over all registered tasks. A single undelivered
            // task makes it int.MaxValue.
            return taskTimeSteps.Values.Select((times) => times.Delivered).Max();
        }

        /// <summary>
        /// Compute the waiting times (i.e. the time between the appearance of a task and its completion).
        /// </summary>
        /// <returns>A list of all waiting times</returns>
        private IEnumerable<int> ComputeWaitingTimes()
        {
            // Both ends count inclusively: a task available at step 3 and delivered at step 7 has
            // a waiting time of 5. A task that was never delivered still holds int.MaxValue here.
            return taskTimeSteps.Values.Select((times) => times.Delivered - times.Available + 1);
        }
        
        private class TaskTimeSteps
        {
            public int Available;
            public int PickedUp;
            public int Delivered;

            /// <summary>
            /// PickedUp and Delivered start at int.MaxValue, which marks a step that has not
            /// happened yet.
            /// </summary>
            public TaskTimeSteps(int timeStepAvailable)
            {
                Available = timeStepAvailable;
                PickedUp = int.MaxValue;
                Delivered = int.MaxValue;
            }
        }

    }
}
