/*
 * Moves the camera with W/S and D/A along its local forward and right axes and with E/Q
 * vertically, scaled by speed and time step. While the right mouse button is held, mouse movement
 * turns it, scaled by sensitivity.
 */
using DefaultNamespace;
using UnityEngine;

namespace Common.Scripts
{
    public class CameraMoveScript : MonoBehaviour
    {
        private Camera cam;
        private float speed = Constants.CAMERA_SPEED;
        private float sensitivity = Constants.CAMERA_SENSITIVITY;

        void Awake()
        {
            // setup references
            cam = GetComponent<Camera>();
        }

        void FixedUpdate()
        {
            // Move the camera based on basic WASD controls.
            Vector3 move = Vector3.zero;
            // Opposite keys cancel each other out. Inside FixedUpdate, Unity's Time.deltaTime
            // returns the fixed step, so speed is distance per second.
            if (Input.GetKey(KeyCode.W)) move += Vector3.forward * speed * Time.deltaTime;
            if (Input.GetKey(KeyCode.S)) move -= Vector3.forward * speed * Time.deltaTime;
            if (Input.GetKey(KeyCode.D)) move += Vector3.right * speed * Time.deltaTime;
            if (Input.GetKey(KeyCode.A)) move -= Vector3.right * speed * Time.deltaTime;
            if (Input.GetKey(KeyCode.E)) move += Vector3.up * speed * Time.deltaTime;
            if (Input.GetKey(KeyCode.Q)) move -= Vector3.up * speed * Time.deltaTime;

            // Apply movement
            transform.Translate(move);

            // Rotate the camera based on mouse handling.
            if (Input.GetMouseButton(1))
                transform.eulerAngles += sensitivity * new Vector3(Input.GetAxis("Mouse Y"), Input.GetAxis("Mouse X"), 0);
        }
    }
}
