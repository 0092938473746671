/*
 * Helpers that frame a camera using the combined renderer bounds of an object and its children.
 */
using UnityEngine;

namespace Common.Scripts
{
    public static class UnityExtensions
    {
        public static Bounds GetBoundsWithChildren(this GameObject gameObject)
        {
            var renderers = gameObject.GetComponentsInChildren<Renderer>();
            // Starts from the first renderer even if it is disabled, then merges only the enabled
            // ones. With no renderers the result is zero-size bounds at the origin.
            Bounds bounds = renderers.Length == 0 ? new Bounds() : renderers[0].bounds;
            
                for (var i = 1; i < renderers.Length; i++)
                {
                    if (renderers[i].enabled)
                    {
                        bounds.Encapsulate(renderers[i].bounds);
                    }
                }

            return bounds;
        }
        
        public static void FocusOn(this Camera camera, GameObject focusedObject, float marginPercentage)
        {
            var bounds = focusedObject.GetBoundsWithChildren();
            float objectSize = bounds.extents.magnitude;
            // Radius 10, margin 1.2 and a 60 degree field of view give 12 / sin 30°, which is 24.
            // The camera backs off along -z from the object's pivot, not from the bounds centre.
            float distance = objectSize * marginPercentage / Mathf.Sin(Mathf.Deg2Rad * camera.fieldOfView / 2.0f);
            camera.transform.position = focusedObject.transform.position - Vector3.forward * distance;
            camera.nearClipPlane = distance - objectSize;
        }
    }
}
