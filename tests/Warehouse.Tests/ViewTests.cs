/*
 * Checks what the built scene shows. This covers the floor cells, the endpoint markers of a task,
 * and a robot's colour and cross while it holds a task and after delivery. It also covers the
 * camera's start pose, its keyboard and mouse control, and FocusOn. Input is static state, so the
 * camera test clears it in a finally block to keep later tests from inheriting held keys or axes.
 */
using System;
using System.Linq;
using Common.Scripts;
using Common.Warehouse;
using DefaultNamespace;
using Unity.MLAgents;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Warehouse.Tests
{
    public class ViewTests
    {
        [Fact]
        public void TheFloorTheEndPointsAndTheRobotsShowTheWarehouseAndItsTasks()
        {
            // Task 0 gets release time 3 so its pick-up cell has a number to show.
            var scene = Harness.Load("OfflineCentralized", ("tasks.json", "[0].ReleaseTime", "3"));
            var dispatcher = new Dispatcher();
            Academy.Instance.Communicator = dispatcher.Exchange;
            scene.Step();

            var floor = Object.FindObjectsOfType<Floor>().Single().transform;
            // Cells are the floor's direct child renderers, keyed by integer world (x, z). A count
            // of 36 means a 6 by 6 grid.
            var cells = floor.gameObject.GetComponentsInChildren<Renderer>().Where(cell => cell.transform.parent == floor)
                .ToDictionary(cell => ((int) cell.transform.position.x, (int) cell.transform.position.z));
            Assert.Equal(36, cells.Count);
            // Only the wall cell is raised and has an enabled trigger collider. The plain tile and
            // the parking cell differ only in colour.
            foreach (var (position, color, height, wall) in new[]
                     {
                         ((0, 0), Constants.COLOR_WALL, Constants.HEIGHT_WALL, true),
                         ((2, 2), Constants.COLOR_TILE, Constants.HEIGHT_TILE, false),
                         ((2, 1), Constants.COLOR_PARKING, Constants.HEIGHT_TILE, false)
                     })
            {
                Assert.Equal(color, cells[position].material.color);
                Assert.Equal(new Vector3(1f, height, 1f), cells[position].transform.localScale);
                Assert.Equal(wall, cells[position].GetComponent<BoxCollider>().enabled);
                Assert.Equal(wall, cells[position].GetComponent<BoxCollider>().isTrigger);
            }

            // Task 0 goes from (1, 1), released at 3, to (1, 4).
            var task = scene.Manager.allTasks[0];
            var taskColor = scene.Manager.currentTasks[task];
            // GetNegativeColor inverts each channel: red (1, 0, 0) becomes cyan (0, 1, 1).
            Assert.Equal(new Color(0f, 1f, 1f), new Color(1f, 0f, 0f).GetNegativeColor());
            var pickUp = cells[(1, 1)].transform;
            Assert.Equal(taskColor, cells[(1, 1)].material.color);
            // The pick-up cell shows the release time in the task colour's negative and has no
            // cross.
            Assert.Equal("3", pickUp.Find(Constants.ENDPOINT_TEXT).GetComponent<TextMesh>().text);
            Assert.Equal(taskColor.GetNegativeColor(), pickUp.Find(Constants.ENDPOINT_TEXT).GetComponent<Renderer>().material.color);
            Assert.False(pickUp.Find(Constants.ENDPOINT_CROSS_PART_1).gameObject.activeSelf);
            var delivery = cells[(1, 4)].transform;
            Assert.Equal(taskColor, cells[(1, 4)].material.color);
            // The delivery cell has no text and shows both cross parts in the negative colour.
            Assert.False(delivery.Find(Constants.ENDPOINT_TEXT).gameObject.activeSelf);
            foreach (var cross in new[] {Constants.ENDPOINT_CROSS_PART_1, Constants.ENDPOINT_CROSS_PART_2})
            {
                Assert.True(delivery.Find(cross).gameObject.activeSelf);
                Assert.Equal(taskColor.GetNegativeColor(), delivery.Find(cross).GetComponent<Renderer>().material.color);
            }

            // The camera sits one tile past the larger side, (6 + 1, 6, -1), looking at the centre.
            var camera = Object.FindObjectsOfType<Camera>().Single().transform;
            Assert.Equal(new Vector3(7f, 6f, -1f), camera.position);
            // The camera's forward vector is compared with the unit direction to the floor's
            // centre (2.5, 0, 2.5), the middle of cells 0 to 5.
            var look = camera.rotation * Vector3.forward - (new Vector3(2.5f, 0f, 2.5f) - camera.position).normalized;
            Assert.True(look.magnitude < 1e-4f);

            // Robot 0 is handed task 0 and picks it up in the first tick, delivers it in the fourth.
            Transform Cube(int robot) => scene.Manager.robotGameObjects[scene.RobotIds()[robot]].transform.Find(Constants.ROBOT_AGENT).Find(Constants.ROBOT_AGENTCUBE_BLUE);
            var robot = Cube(0);
            var idleColor = robot.GetComponent<Renderer>().material.color;
            Assert.False(robot.Find(Constants.ROBOT_CROSS_PART_1).gameObject.activeSelf);
            while (dispatcher.Exchanges < 1) scene.Step();
            Assert.Equal(taskColor, robot.GetComponent<Renderer>().material.color);
            // Only the robot holding the task takes its colour.
            Assert.NotEqual(taskColor, Cube(1).GetComponent<Renderer>().material.color);
            foreach (var cross in new[] {Constants.ROBOT_CROSS_PART_1, Constants.ROBOT_CROSS_PART_2})
            {
                Assert.True(robot.Find(cross).gameObject.activeSelf);
                Assert.Equal(taskColor.GetNegativeColor(), robot.Find(cross).GetComponent<Renderer>().material.color);
            }

            while (dispatcher.Exchanges < 4) scene.Step();
            Assert.Equal(idleColor, robot.GetComponent<Renderer>().material.color);
            Assert.False(robot.Find(Constants.ROBOT_CROSS_PART_1).gameObject.activeSelf);
            Assert.Equal(Constants.COLOR_ENDPOINT, cells[(1, 1)].material.color);
            Assert.False(pickUp.Find(Constants.ENDPOINT_TEXT).gameObject.activeSelf);
            Assert.False(delivery.Find(Constants.ENDPOINT_CROSS_PART_1).gameObject.activeSelf);
        }

        [Fact]
        public void TheCameraMovesWithTheKeysAndTurnsWithTheMouse()
        {
            var scene = Harness.Load("OnlineDecentralized");
            scene.Step();
            var camera = Object.FindObjectsOfType<Camera>().Single().transform;
            // This is the distance one step should move the camera while a key is held: W moves it
            // forward, E up and Q down, along the camera's own axes.
            var step = Constants.CAMERA_SPEED * Time.fixedDeltaTime;
            try
            {
                foreach (var (key, direction) in new[] {(KeyCode.W, Vector3.forward), (KeyCode.E, Vector3.up), (KeyCode.Q, -1f * Vector3.up)})
                {
                    // The target is computed from the pose before the key is pressed.
                    var expected = camera.position + camera.rotation * direction * step;
                    Input.keysHeld.Add(key);
                    scene.Step();
                    // Keys are released before the next pair, so each step moves along a single
                    // direction.
                    Input.keysHeld.Clear();
                    Assert.True((camera.position - expected).magnitude < 1e-4f, $"{key}: {camera.position} != {expected}");
                }

                // With mouse button 1 held, Mouse Y times the sensitivity adds to the x angle and
                // Mouse X to the y angle: 0.5 and 1 times CAMERA_SENSITIVITY here.
                var angles = camera.eulerAngles + Constants.CAMERA_SENSITIVITY * new Vector3(0.5f, 1f, 0f);
                Input.mouseButtonsHeld.Add(1);
                Input.axes["Mouse X"] = 1f;
                Input.axes["Mouse Y"] = 0.5f;
                scene.Step();
                Assert.True((camera.eulerAngles - angles).magnitude < 1e-3f, $"{camera.eulerAngles} != {angles}");
            }
            finally
            {
                // The static input is reset even when an assertion fails.
                Input.keysHeld.Clear();
                Input.mouseButtonsHeld.Clear();
                Input.axes.Clear();
            }
        }

        [Fact]
        public void FocusOnPlacesTheCameraInFrontOfTheObjectAtItsDistance()
        {
            Harness.Load("OfflineCentralized");
            var focused = new GameObject("Focused");
            focused.AddComponent<MeshRenderer>();
            // Half the scale, (3, 4, 0), has length 5, which is the radius used below.
            focused.transform.localScale = new Vector3(6f, 8f, 0f);
            focused.transform.position = new Vector3(1f, 2f, 3f);
            var camera = new GameObject("Camera").AddComponent<Camera>();

            camera.FocusOn(focused, 1f);

            // Radius 5 in half of a 60 degree view: 5 / sin 30° = 10 in front, the near plane at 5.
            Assert.True((camera.transform.position - new Vector3(1f, 2f, -7f)).magnitude < 1e-4f, camera.transform.position.ToString());
            Assert.Equal(5f, camera.nearClipPlane, 4);
        }
    }
}
