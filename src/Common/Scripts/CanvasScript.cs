/*
 * Every frame, copies the simulation manager's errorMessageCanvas into the Text component on the
 * same GameObject.
 */
using Common.SimulationManager;
using UnityEngine;
using UnityEngine.UI;

namespace Common.Scripts
{
    public class CanvasScript : MonoBehaviour
    {
        private ISimulationManager simulationManager;
        [SerializeField]
        private MonoBehaviour SimulationController;
        private Text message;
        
        void Start()
        {
            // The serialized controller must implement ISimulationManager; otherwise the cast
            // yields null.
            simulationManager = SimulationController as ISimulationManager;
            message = gameObject.GetComponent<Text>();
        }

        void Update()
        {
            message.text = simulationManager.errorMessageCanvas;
        }
    }
}
