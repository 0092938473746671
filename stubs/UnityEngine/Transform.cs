// Stand-in for the Unity engine, which no registry serves: the Transform. A child takes its parent's
// translation and scale; rotations are each object's own.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        /// <summary>
        /// Setting the parent keeps the world position.
        /// </summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                var worldPosition = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                parentTransform?.children.Add(this);
                position = worldPosition;
            }
        }

        public Transform Find(string n) => children.FirstOrDefault(child => child.gameObject.name == n);

        /// <summary>
        /// Moves along the object's own axes.
        /// </summary>
        public void Translate(Vector3 translation)
        {
            position += rotation * translation;
        }

        public void LookAt(Vector3 worldPosition)
        {
            var direction = (worldPosition - position).normalized;
            rotation = Quaternion.Euler(-MathF.Asin(direction.y) * Mathf.Rad2Deg,
                MathF.Atan2(direction.x, direction.z) * Mathf.Rad2Deg, 0f);
        }
    }
}
