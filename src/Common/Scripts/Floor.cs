/*
 * Builds the warehouse floor once at start from the manager's parameter matrix, creating one tile
 * object per cell. Each cell code chooses a prefab and a colour. Endpoint tiles get their EndPoint
 * wired to the manager and are registered in endPoints by grid position. The current tasks are
 * then painted onto their endpoints and the camera is aimed at the floor. If parameters is null,
 * nothing is built.
 */
using System;
using System.Linq;
using Common.SimulationManager;
using DefaultNamespace;
using UnityEngine;

namespace Common.Scripts
{
    public class Floor : MonoBehaviour
    {
        [SerializeField]
        GameObject tileWallPrefab;
        
        [SerializeField]
        GameObject endPointPrefab;
        
        [SerializeField]
        Camera mainCamera;
        
        /// <summary>
        /// Holds the controller component, which Start casts to ISimulationManager. If it does not
        /// implement the interface, the cast yields null and the next access throws.
        /// </summary>
        [SerializeField]
        private MonoBehaviour SimulationController;
        private ISimulationManager simulationManager;

        
        private void Start()
        {
            
            
            simulationManager = SimulationController as ISimulationManager;

            if (simulationManager.parameters != null)
            {
                // Rows come from the outer array, and each row is read up to the length of row 0.
                for (int i = 0; i < simulationManager.parameters.Matrix.Length; i++)
                {
                    for (int j = 0; j < simulationManager.parameters.Matrix[0].Length; j++)
                    {
                        GameObject tileInstance;
                        // Wall, tile and endpoint codes are handled explicitly; any other code is
                        // drawn in the parking colour.
                        if (simulationManager.parameters.Matrix[i][j] == Constants.CODE_WALL)
                        {
                            tileInstance = Instantiate(tileWallPrefab);
                            tileInstance.GetComponent<Renderer>().material.color = Constants.COLOR_WALL;
                        }else if (simulationManager.parameters.Matrix[i][j] == Constants.CODE_TILE)
                        {
                            tileInstance = Instantiate(tileWallPrefab);
                            tileInstance.GetComponent<Renderer>().material.color = Constants.COLOR_TILE;
                        }else if (simulationManager.parameters.Matrix[i][j] == Constants.CODE_ENDPOINT)
                        {
                            tileInstance = Instantiate(endPointPrefab);
                            tileInstance.GetComponent<EndPoint>().simulationManager = simulationManager;
                            tileInstance.GetComponent<EndPoint>().ResetColors();
                            // Keyed by a Position with value equality, so the task loop below can
                            // find the tile using a task's own Position instances.
                            simulationManager.endPoints[new Position(i, j)] = tileInstance;
                         }
                        else
                        {
                            tileInstance = Instantiate(tileWallPrefab);
                            tileInstance.GetComponent<Renderer>().material.color = Constants.COLOR_PARKING;
                        }

                        // Only walls keep an enabled trigger collider, so robots register overlaps
                        // only with walls.
                        tileInstance.GetComponent<BoxCollider>().enabled = 
                            simulationManager.parameters.Matrix[i][j] == Constants.CODE_WALL;
                        tileInstance.GetComponent<BoxCollider>().isTrigger =
                            simulationManager.parameters.Matrix[i][j] == Constants.CODE_WALL;
                        tileInstance.transform.localScale =
                            new Vector3(Constants.SIZE_TILE, 
                                simulationManager.parameters.Matrix[i][j] == Constants.CODE_WALL? 
                                    Constants.HEIGHT_WALL : Constants.HEIGHT_TILE,
                                    Constants.SIZE_TILE);
                        // Row i maps to x and column j to z, the same mapping the robots use, so a
                        // robot on node (i, j) stands over this tile.
                        tileInstance.transform.position = 
                            new Vector3(i*Constants.SIZE_TILE, 0f, j*Constants.SIZE_TILE);
                        // Parenting lets SetCamera measure the whole floor through its child
                        // renderers.
                        tileInstance.transform.parent = gameObject.transform;
                    }
                }
                
                
                // Every current task's pickup and delivery must be endpoint cells, or the lookup
                // throws. If one tile is both one task's pickup and another's delivery, the later
                // call sets its look.
                foreach (var taskPair in simulationManager.currentTasks)
                {
                    simulationManager.endPoints[taskPair.Key.PickUp].GetComponent<EndPoint>().SetAsPickUp(taskPair.Key);
                    simulationManager.endPoints[taskPair.Key.Delivery].GetComponent<EndPoint>().SetAsDelivery(taskPair.Key);
                }

                SetCamera();
            }
        }

        private void SetCamera()
        {
            var max = Math.Max(simulationManager.parameters.Matrix.Length, simulationManager.parameters.Matrix[0].Length);

            // For a 10 by 6 grid with tile size 1, max is 10, so the camera sits at (11, 10, -1)
            // beyond the grid's corner and then turns to the floor's centre.
            mainCamera.gameObject.transform.position = new Vector3(Constants.SIZE_TILE*max + Constants.SIZE_TILE, 
                Constants.SIZE_TILE*max, -Constants.SIZE_TILE);
            mainCamera.gameObject.transform.LookAt(this.gameObject.GetBoundsWithChildren().center); 
        }
        
    }
    
 
}
