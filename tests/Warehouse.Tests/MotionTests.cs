/*
 * Steps the scene with hand-written orders and checks robot motion. One test checks how far a
 * robot moves and turns in each step. The other checks that a collision stops the exchanges and
 * freezes the robots' positions and the manager's time step. The collision can be two robots
 * swapping cells or one driving into a wall.
 */
using System.Linq;
using Unity.MLAgents;
using UnityEngine;
using Xunit;

namespace Warehouse.Tests
{
    public class MotionTests
    {
        [Fact]
        public void ARobotMovesAndTurnsAtTheTilePace()
        {
            var scene = Harness.Load("OfflineCentralized");
            var ids = scene.RobotIds();
            var robot = scene.Manager.robotGameObjects[ids[0]].transform;
            // The flag lets the loop below step until the first order has been given.
            var exchanged = false;
            Academy.Instance.Communicator = line =>
            {
                exchanged = true;
                // The first robot is ordered to (2, 2) with a 90 degree heading. The asserts
                // expect x to stay at 2 while z grows from 1.
                return Dispatcher.Answer(line, id => id == ids[0] ? new[] {id, 2, 2, 90, 0, 0} : new[] {id, 3, 1, 0, 0, 0});
            };
            while (!exchanged) scene.Step();

            for (var step = 0; step < 5; step++) scene.Step();

            // 500 ms a tile and 90 degrees a turn: a step of 0.02 s goes 0.04 of a tile and 3.6 degrees.
            Assert.Equal(2f, robot.position.x, 4);
            Assert.Equal(1f + 5 * 0.04f, robot.position.z, 4);
            Assert.Equal(5 * 3.6f, robot.eulerAngles.y, 3);
        }

        [Theory]
        [InlineData(3, 1, 2, 1)]
        [InlineData(2, 0, 3, 1)]
        public void ACollisionFreezesTheRobotsAndTheRun(int row0, int column0, int row1, int column1)
        {
            // The robots swap cells, passing through each other; or the first drives into the wall.
            var scene = Harness.Load("OnlineCentralized");
            var ids = scene.RobotIds();
            var exchanges = 0;

            // No answer is given after the third exchange. The check that exchanges is 1 shows the
            // collision ended the run after the first order.
            scene.Run(line => ++exchanges > 3 ? null : Dispatcher.Answer(line,
                id => id == ids[0] ? new[] {id, row0, column0, 0, 0, 0} : new[] {id, row1, column1, 0, 0, 0}));

            Assert.True(scene.Manager.collisions);
            Assert.Equal(1, exchanges);
            Assert.Equal(new[] {"Collision!"}, GUI.screen);
            var positions = ids.Select(id => scene.Manager.robotGameObjects[id].transform.position).ToArray();
            var timeStep = scene.Manager.timeStep;
            // Thirty more steps must leave every position and the time step unchanged.
            for (var step = 0; step < 30; step++) scene.Step();
            Assert.Equal(positions, ids.Select(id => scene.Manager.robotGameObjects[id].transform.position));
            Assert.Equal(timeStep, scene.Manager.timeStep);
        }
    }
}
