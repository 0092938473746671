// Stand-in for Unity's ML-Agents package, which no registry serves: observations, actions and the
// behaviour parameters, with only the members the warehouse scripts and the start call.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.MLAgents.Sensors
{
    public class VectorSensor
    {
        private readonly int observationSize;
        private readonly List<float> observations = new List<float>();

        public VectorSensor(int observationSize)
        {
            this.observationSize = observationSize;
        }

        /// <summary>
        /// Only float is taken here, so an int converts to float; ML-Agents also has Vector3, bool
        /// and other overloads.
        /// </summary>
        public void AddObservation(float observation)
        {
            observations.Add(observation);
        }

        /// <summary>
        /// Exactly observationSize values: padded with zeros or truncated.
        /// </summary>
        internal float[] Observations() =>
            observations.Concat(Enumerable.Repeat(0f, observationSize)).Take(observationSize).ToArray();
    }
}

namespace Unity.MLAgents.Actuators
{
    /// <summary>
    /// No indexer or Length here, unlike ML-Agents' ActionSegment; it can only be enumerated.
    /// </summary>
    public readonly struct ActionSegment<T> : IEnumerable<T> where T : struct
    {
        private readonly T[] array;

        public ActionSegment(T[] actionArray)
        {
            array = actionArray;
        }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>) array).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public readonly struct ActionBuffers
    {
        public ActionBuffers(int[] discreteActions)
        {
            DiscreteActions = new ActionSegment<int>(discreteActions);
        }

        public ActionSegment<int> DiscreteActions { get; }
    }

    public struct ActionSpec
    {
        public int[] BranchSizes { get; private set; }

        public static ActionSpec MakeDiscrete(params int[] branchSizes) => new ActionSpec {BranchSizes = branchSizes};
    }
}

namespace Unity.MLAgents.Policies
{
    public class BrainParameters
    {
        public int VectorObservationSize = 1;
        public Actuators.ActionSpec ActionSpec;
    }

    public class BehaviorParameters : MonoBehaviour
    {
        public BrainParameters BrainParameters = new BrainParameters();
    }
}
