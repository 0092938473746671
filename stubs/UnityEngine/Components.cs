// Stand-in for the Unity engine, which no registry serves: renderers, colliders, physics triggers,
// camera and text, with only the members the warehouse scripts and the start call. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material
    {
        public Color color = Color.white;

        public Material()
        {
        }

        public Material(Material source)
        {
            color = source.color;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial = new Material();
        private bool ownMaterial;

        /// <summary>
        /// The renderer's own copy of its shared material, made on first use.
        /// </summary>
        public Material material
        {
            get
            {
                if (!ownMaterial) sharedMaterial = new Material(sharedMaterial);
                ownMaterial = true;
                return sharedMaterial;
            }
        }

        /// <summary>
        /// The world bounds of a unit cube under the transform.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TextMesh : Component
    {
        public string text;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
    }

    public class Rigidbody : Component
    {
        public bool useGravity = true;
        public bool isKinematic;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
    }

    public static class Physics
    {
        private static HashSet<(BoxCollider, BoxCollider)> touching = new HashSet<(BoxCollider, BoxCollider)>();

        /// <summary>
        /// Sends OnTriggerEnter to both objects when two enabled box colliders (the boxes of their
        /// transforms) start to overlap, one of them with a Rigidbody and one a trigger. The scripts
        /// move the transforms themselves, so no body is moved here.
        /// </summary>
        public static void Simulate(float step)
        {
            var colliders = Object.FindObjectsOfType<BoxCollider>().Where(collider => collider.enabled).ToArray();
            var now = new HashSet<(BoxCollider, BoxCollider)>();
            for (var i = 0; i < colliders.Length; i++)
            for (var j = i + 1; j < colliders.Length; j++)
            {
                BoxCollider a = colliders[i], b = colliders[j];
                if ((a.GetComponent<Rigidbody>() ?? b.GetComponent<Rigidbody>()) == null ||
                    !(a.isTrigger || b.isTrigger) || !Overlap(a.transform, b.transform)) continue;
                now.Add((a, b));
                if (touching.Contains((a, b))) continue;
                a.gameObject.SendMessage("OnTriggerEnter", b);
                b.gameObject.SendMessage("OnTriggerEnter", a);
            }

            touching = now;
        }

        private static bool Overlap(Transform a, Transform b)
        {
            var distance = a.position - b.position;
            var reach = (a.lossyScale + b.lossyScale) / 2f;
            return MathF.Abs(distance.x) < reach.x && MathF.Abs(distance.y) < reach.y && MathF.Abs(distance.z) < reach.z;
        }
    }
}
