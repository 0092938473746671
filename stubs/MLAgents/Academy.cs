// Stand-in for Unity's ML-Agents package, which no registry serves: the Academy and its communicator.
// Each EnvironmentStep in which an agent asked for a decision is one exchange with the outside
// algorithm: one JSON line out (queued side-channel messages, the asking agents' observations), one
// line in (side-channel messages, then one action array per asking agent).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using Unity.MLAgents.SideChannels;
using UnityEngine;

namespace Unity.MLAgents
{
    public class Academy : IDisposable
    {
        private readonly List<Agent> agents = new List<Agent>();

        public static Academy Instance { get; } = new Academy();

        /// <summary>
        /// The exchange with the outside algorithm, handed in by the host: it takes the line out and
        /// returns the line in, or null once the algorithm has closed.
        /// </summary>
        public Func<string, string> Communicator { get; set; }

        public bool IsCommunicatorOn => Communicator != null;

        internal void Register(Agent agent)
        {
            if (!agents.Contains(agent)) agents.Add(agent);
        }

        public void EnvironmentStep()
        {
            var asking = agents.Where(agent => agent.decisionRequested).ToList();
            if (asking.Count == 0 || !IsCommunicatorOn) return;
            var line = JsonConvert.SerializeObject(new
            {
                SideChannels = SideChannelManager.TakeQueuedMessages(),
                Agents = asking.Select(agent => new {Name = agent.gameObject.name, Observations = agent.Observe()})
            });
            var reply = Communicator(line);
            if (reply == null)
            {
                Communicator = null;
                return;
            }

            var input = JsonConvert.DeserializeObject<Reply>(reply);
            foreach (var message in input.SideChannels ?? new List<SideChannelManager.ChannelMessage>())
                SideChannelManager.Deliver(message);
            for (var i = 0; i < asking.Count; i++)
            {
                asking[i].decisionRequested = false;
                var actions = input.Actions != null && i < input.Actions.Length
                    ? input.Actions[i]
                    : new int[asking[i].GetComponent<BehaviorParameters>().BrainParameters.ActionSpec.BranchSizes?.Length ?? 0];
                asking[i].OnActionReceived(new ActionBuffers(actions));
            }
        }

        /// <summary>
        /// Forgets the agents and the side channels and closes the communicator, so that a next run
        /// starts afresh.
        /// </summary>
        public void Dispose()
        {
            agents.Clear();
            SideChannelManager.UnregisterAll();
            Communicator = null;
        }

        private class Reply
        {
            public List<SideChannelManager.ChannelMessage> SideChannels;
            public int[][] Actions;
        }
    }

    public class Agent : MonoBehaviour
    {
        internal bool decisionRequested;

        protected virtual void OnEnable()
        {
            Academy.Instance.Register(this);
        }

        public void RequestDecision()
        {
            decisionRequested = true;
        }

        public virtual void CollectObservations(Sensors.VectorSensor sensor)
        {
        }

        public virtual void OnActionReceived(ActionBuffers actionBuffers)
        {
        }

        internal float[] Observe()
        {
            var sensor = new Sensors.VectorSensor(GetComponent<BehaviorParameters>().BrainParameters.VectorObservationSize);
            CollectObservations(sensor);
            return sensor.Observations();
        }
    }
}
