using System;
using System.IO;
using DefaultNamespace;
using Newtonsoft.Json;
using UnityEngine;


namespace Common.Warehouse
{
    /// <summary>
    /// Loads the task list and validates it against the layout and the mode. Every constructor
    /// failure throws.
    /// </summary>
    public class ReadTasks
    {
        public Scripts.Task[] ListOfTasks;
        
        public ReadTasks(string relPathToFile, WarehouseParameters parameters, bool isOnline)
        {
            // With no tasks file, only online mode with RandomTasks is accepted, and it starts
            // with an empty list.
            if (relPathToFile == null)
            {
                if (!isOnline)
                {
                    throw new Exception("In offline mode a list of tasks should be provided");
                }

                if (isOnline && !parameters.RandomTasks)
                {
                    throw new Exception("In online mode with RandomTasks false, a list of tasks should be provided");
                }

                ListOfTasks = new Scripts.Task[] {};
            }
            else
            {
                var json = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, relPathToFile));
                // A file whose content is "null" gives a null array, and the steps below would
                // then fail on it.
                ListOfTasks = JsonConvert.DeserializeObject<Scripts.Task[]>(json);
            }
            
            // IDs are set before validation, so an error message about a task already shows its
            // index-based ID.
            SetTaskIDs();
            // Order matters: positions and priorities are checked before the count, so a malformed
            // task is reported first.
            CheckProvidedTasks(ListOfTasks, parameters.Matrix, isOnline);
            // Random tasks are generated as they are needed, so no task list is counted.
            if (!parameters.RandomTasks)
            {
                CheckNumberOfTasks(ListOfTasks, parameters.NumberOfTasks, isOnline);
            }
        }

        // Check validity of provided tasks (from list of tasks or random)
        private void CheckProvidedTasks(Scripts.Task[] listOfTasks, int[][] matrix, bool isOnline)
        {
            // Check if a pickup/delivery location must be an endpoint
            // Check if the priority is assigned properly
            // Check that no release time is given in an online setting
            foreach (var task in listOfTasks)
            {
                // Row and column are not bounds-checked; coordinates outside the matrix throw
                // IndexOutOfRangeException instead of this message.
                if (matrix[task.PickUp.Row][task.PickUp.Column] != Constants.CODE_ENDPOINT)
                {
                    throw new Exception($"Pick up in provided task {task} does not correspond to an endpoint.");
                }

                if (matrix[task.Delivery.Row][task.Delivery.Column] != Constants.CODE_ENDPOINT)
                {
                    throw new Exception($"Delivery in provided task {task} does not correspond to an endpoint.");
                }

                // Online tasks are released when they arrive, so only 0 (or an omitted field) is
                // allowed.
                if (isOnline && task.ReleaseTime != 0)
                {
                    throw new Exception("Release times for tasks are not allowed in online setting. " +
                                        "Should be equal to 0 or field should be removed.");
                }

                if (task.Priority != Constants.PRIORITY_LOW && task.Priority != Constants.PRIORITY_MEDIUM &&
                    task.Priority != Constants.PRIORITY_HIGH)
                {
                    throw new Exception($"Provided task {task} has a invalid priority: {task.Priority}");
                }
            }
        }
        
        // Check if sufficient tasks are provided
        private void CheckNumberOfTasks(Scripts.Task[] listOfTasks, int numberOfTasks, bool isOnline)
        {
            // Always check if enough tasks are provided
            if (listOfTasks.Length < numberOfTasks)
            {
                throw new Exception($"Provided list of tasks contains {listOfTasks.Length} tasks but there are at least NumberOfTasks ({numberOfTasks}) tasks needed");
            }
            // Check if the provided number of tasks coincides with NumberOfTasks specified in the config
            if (!isOnline && listOfTasks.Length != numberOfTasks)
            {
                throw new Exception($"In an offline setting, the provided list of tasks must contain exactly NumberOfTasks ({numberOfTasks}) tasks");
            }
        }

        // Each element in the list of tasks gets a unique task ID
        // (which should match the index in the array, but we can't be sure if this is also true in the file)
        private void SetTaskIDs()
        {
            for (var i = 0; i < ListOfTasks.Length; i++)
            {
                // IDs equal the array index, so an ID from the algorithm can be used directly as
                // the index into the list order.
                ListOfTasks[i].TaskId = i;
            }
        }
    }
}
