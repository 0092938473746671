using System;
using System.ComponentModel;
using Common.Scripts;
using DefaultNamespace;
using Newtonsoft.Json;

namespace Common.Warehouse
{
	/// <summary>
	/// This class represents the configuration file. It contains all necessary parameters to initialize the warehouse,
	/// as well as some additional metrics (to compute some statistics)
	/// </summary>
	public class WarehouseParameters
	{
		/// <summary>
		/// Required.Always makes deserialization fail when any of these properties is missing.
		/// </summary>
		[JsonProperty(Required = Required.Always)]
		public int[][] Matrix { get; set; }

		[JsonProperty(Required = Required.Always)]
		public int Rotation { get; set; }

		[JsonProperty(Required = Required.Always)]
		public int TimeRobotPerTile { get; set; }

		[JsonProperty(Required = Required.Always)]
		public int NumberOfRobots { get; set; }

		[JsonProperty(Required = Required.Always)]
		public Node[] InitialNodes { get; set; }

		[JsonProperty(Required = Required.Always)]
		public int NumberOfTasks { get; set; }

		[JsonProperty(Required = Required.Always)]
		public bool RandomTasks { get; set; }

		/// <summary>
		/// Optional. When it is absent, the value stays 0.
		/// </summary>
		[DefaultValue(0)]
		public double PriorityImportance { get; set; }
		
		/// <summary>
		/// Order matters. CheckMatrix supplies the endpoint count used by CheckNumberOfTasks, and
		/// CheckNumberOfRobots must pass before CheckValidityNodes indexes InitialNodes up to
		/// NumberOfRobots.
		/// </summary>
		public void CheckParameterValidity(bool isOnline)
		{
			var numberOfEndpoints = CheckMatrix();
			CheckRotation();
			CheckNumberOfRobots();
			CheckValidityNodes();
			CheckNumberOfTasks(numberOfEndpoints, isOnline);
			CheckRandomTasks(isOnline);
			CheckPriority();
		}

		/// <summary>
		/// check validity of matrix from config.json
		/// </summary>
		/// <returns>number of endpoints in matrix</returns>
		/// <exception cref="Exception"></exception>
		private int CheckMatrix()
		{
			var endpoints = 0;

			var rows = Matrix.Length;
			if (rows == 0)
			{
				throw new Exception("Matrix has length 0.");
			}

			// The first row's width sets the expected width for every row.
			var cols = Matrix[0].Length;

			for (var i = 0; i < rows; i++)
			{
				if (Matrix[i].Length != cols)
				{
					throw new Exception("Matrix has incorrect shape");
				}

				for (var j = 0; j < cols; j++)
				{
					if (IsInvalidCode(Matrix[i][j]))
						throw new Exception($"Matrix contains unaccepted value {Matrix[i][j]} at ({i}, {j})");
					if (Matrix[i][j] == Constants.CODE_ENDPOINT)
					{
						endpoints += 1;
					}
				}
			}

			if (endpoints == 0)
			{
				throw new Exception("There are no endpoints in the matrix.");
			}

			return endpoints;
		}

		/// <summary>
		/// check validity of rotation (is divisor of 90 degrees)
		/// </summary>
		/// <exception cref="Exception"></exception>
		private void CheckRotation()
		{
			// For example, 30 and 45 pass and 40 fails.
			if (90 % Rotation != 0)
			{
				throw new Exception($"Invalid rotation {Rotation} in config file. Should be a divisor of 90.");
			}
		}

		/// <summary>
		/// check that the number of robots corresponds with the number of initial nodes
		/// </summary>
		/// <exception cref="Exception"></exception>
		private void CheckNumberOfRobots()
		{
			if (NumberOfRobots != InitialNodes.Length)
			{
				throw new Exception(
					$"Number of robots ({NumberOfRobots}) does not coincide with number of initial nodes ({InitialNodes.Length}).");
			}
		}

		/// <summary>
		/// check validity of initial nodes
		/// </summary>
		/// <exception cref="Exception"></exception>
		private void CheckValidityNodes()
		{
			for (var i = 0; i < NumberOfRobots; i++)
			{
				var node = InitialNodes[i];

				var pos = node.GridPosition;
				if (Matrix[pos.Row][pos.Column] != Constants.CODE_PARKING)
				{
					throw new Exception($"Initial node {node} is not a parking node.");
				}

				if (IsInvalidNodeRotation(node.Degrees))
				{
					throw new Exception($"Initial node {node} has an invalid rotation.");
				}
			}
		}

		/// <summary>
		/// check that half of the number of endpoints are reserved for drop off points in an online setting
		/// </summary>
		/// <param name="numberOfEndpoints"></param>
		/// <param name="isOnline"></param>
		/// <exception cref="Exception"></exception>
		private void CheckNumberOfTasks(int numberOfEndpoints, bool isOnline)
		{
			// Every task needs its own pick-up and delivery endpoint, hence the halving. Integer
			// division means 5 endpoints allow at most 2 tasks.
			if (isOnline && NumberOfTasks > numberOfEndpoints / 2)
			{
				throw new Exception(
					$"In online mode, the number of endpoints ({numberOfEndpoints}) should be at least double times NumberOfTasks ({NumberOfTasks})");
			}
		}

		/// <summary>
		/// check that the priority importance is between 0 and 1
		/// </summary>
		/// <exception cref="Exception"></exception>
		private void CheckPriority()
		{
			if (PriorityImportance < 0 || PriorityImportance > 1)
			{
				throw new Exception("Invalid PriorityImportance, must be number between 0 and 1.");
			}
		}

		/// <summary>
		/// check that RandomTasks is false in the offline setting
		/// </summary>
		/// <param name="isOnline">boolean indicating if the simulation is online</param>
		/// <exception cref="Exception"></exception>
		private void CheckRandomTasks(bool isOnline)
		{
			if (!isOnline && RandomTasks)
			{
				throw new Exception("In an offline setting, RandomTasks parameter must be false");
			}
		}

		/// <summary>
		/// check if code from matrix is valid
		/// </summary>
		/// <param name="code">code to check</param>
		/// <returns>Boolean indicating whether or not the code is valid</returns>
		private bool IsInvalidCode(int code)
		{
			// Only these four cell codes are accepted anywhere in the matrix.
			return code != Constants.CODE_WALL && code != Constants.CODE_TILE &&
			       code != Constants.CODE_PARKING && code != Constants.CODE_ENDPOINT;
		}

		/// <summary>
		/// check if the node rotation of a node is valid
		/// </summary>
		/// <param name="rotation">rotation of the node</param>
		/// <returns>Boolean indicating whether or not the node rotation code is valid</returns>
		private bool IsInvalidNodeRotation(int rotation)
		{
			// Degrees must be a multiple of Rotation. With Rotation 45, the values 0, 90 and 135
			// pass and 30 fails.
			return rotation % Rotation != 0;
		}
	}
}
