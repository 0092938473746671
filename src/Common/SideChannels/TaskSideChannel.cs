/*
 * Side channel that sends task messages out and receives task assignments, passing each assignment
 * to the simulation manager's AssignTask.
 */
using System;
using Common.SimulationManager;
using DefaultNamespace;
using Newtonsoft.Json;
using Unity.MLAgents.SideChannels;
using UnityEngine;
using Task = Common.Scripts.Task;

namespace Common.SideChannels
{
    /// <summary>
    /// Define sidechannel to share info with interceptor.
    /// </summary>
    public class TaskSideChannel : SideChannel
    {
        public ISimulationManager SimulationManager;
        
        public TaskSideChannel()
        {
            ChannelId = new Guid(Constants.TASK_SIDE_CHANNEL_ID);
        }

        protected override void OnMessageReceived(IncomingMessage msg)
        {
            // Expects JSON with TaskId and InstanceId, and ignores a message that deserializes to
            // null. SimulationManager must be set before any message arrives, which
            // SetUpSideChannels does right after registration.
            var data = JsonConvert.DeserializeObject<TaskAssignment>(msg.ReadString());
            if (data != null) SimulationManager.AssignTask(data.TaskId, data.InstanceId);
        }

        public void SendEnv(string message)
        {
            using (var msgOut = new OutgoingMessage())
            {
                msgOut.WriteString(message);
                QueueMessageToSend(msgOut);
            }
        }
        
        // Type used to deserialize a task assignment message.
        private class TaskAssignment
        {
            public int TaskId;
            public int InstanceId;
        }
    }
}
