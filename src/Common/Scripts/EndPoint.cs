/*
 * Scene component on an endpoint tile that shows the tile's role for a task through colour. When
 * the tile is unused it shows the plain endpoint colour with no cross or label. As a pickup it
 * takes the task's colour and may show a release-time label; as a delivery it takes the task's
 * colour and shows a cross. The task colour is read from the manager's currentTasks, so
 * simulationManager must be set (Floor does this) and the task registered before either Set method
 * runs.
 */
using Common.Scripts;
using Common.SimulationManager;
using Common.Warehouse;
using DefaultNamespace;
using UnityEngine;

namespace Common.Scripts
{
    public class EndPoint : MonoBehaviour
    {
        public ISimulationManager simulationManager;

        public void ResetColors()
        {
            gameObject.GetComponent<Renderer>().material.color = Constants.COLOR_ENDPOINT;
            transform.Find(Constants.ENDPOINT_CROSS_PART_1).gameObject.SetActive(false);
            transform.Find(Constants.ENDPOINT_CROSS_PART_2).gameObject.SetActive(false);
            transform.Find(Constants.ENDPOINT_TEXT).gameObject.SetActive(false);
        }

        public void SetAsPickUp(Task task)
        {
            var taskColor = simulationManager.currentTasks[task];
            gameObject.GetComponent<Renderer>().material.color = taskColor;
            transform.Find(Constants.ENDPOINT_CROSS_PART_1).gameObject.SetActive(false);
            transform.Find(Constants.ENDPOINT_CROSS_PART_2).gameObject.SetActive(false);
            // The label appears only for a nonzero release time. It shows that number, for example
            // 12, in the colour GetNegativeColor derives from the task colour; a zero leaves the
            // label's state unchanged.
            if (task.ReleaseTime != 0)
            {
                //if the task has a delay, show it
                transform.Find(Constants.ENDPOINT_TEXT).gameObject.SetActive(true);
                transform.Find(Constants.ENDPOINT_TEXT).gameObject.GetComponent<TextMesh>().text = task.ReleaseTime.ToString();
                transform.Find(Constants.ENDPOINT_TEXT).gameObject.GetComponent<MeshRenderer>().material.color = taskColor.GetNegativeColor();
            }
        }

        public void SetAsDelivery(Task task)
        {
            var taskColor = simulationManager.currentTasks[task];
            gameObject.GetComponent<Renderer>().material.color = taskColor;
            // A delivery is marked by the cross, drawn in the negative colour so it stands out on
            // the task colour, and any release-time label is hidden.
            transform.Find(Constants.ENDPOINT_CROSS_PART_1).gameObject.SetActive(true);
            transform.Find(Constants.ENDPOINT_CROSS_PART_2).gameObject.SetActive(true);
            transform.Find(Constants.ENDPOINT_TEXT).gameObject.SetActive(false);
            transform.Find(Constants.ENDPOINT_CROSS_PART_1).GetComponent<Renderer>().material.color = taskColor.GetNegativeColor();
            transform.Find(Constants.ENDPOINT_CROSS_PART_2).GetComponent<Renderer>().material.color = taskColor.GetNegativeColor();
        }
    }
}
