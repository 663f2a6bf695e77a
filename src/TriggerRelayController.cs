using UnityEngine;
using UnityEngine.Events;

namespace GGJ2022.Prototype
{
    /// <summary>
    /// Sits on a trigger collider and hands its trigger messages on, with the GameObject that
    /// touched it, to the handlers wired in the inspector (a character's or an enemy's front
    /// trigger, an enemy's sight zones).
    /// </summary>
    public class TriggerRelayController : MonoBehaviour
    {
        #region - Private Variables (Serializes Field) -

        [SerializeField] private UnityEvent<GameObject> m_hOnTriggerEnter = null;
        [SerializeField] private UnityEvent<GameObject> m_hOnTriggerStay = null;
        [SerializeField] private UnityEvent<GameObject> m_hOnTriggerExit = null;

        #endregion

        #region - Methods (Unity) -

        private void OnTriggerEnter(Collider other)
        {
            m_hOnTriggerEnter?.Invoke(other.gameObject);
        }

        private void OnTriggerStay(Collider other)
        {
            m_hOnTriggerStay?.Invoke(other.gameObject);
        }

        private void OnTriggerExit(Collider other)
        {
            m_hOnTriggerExit?.Invoke(other.gameObject);
        }

        #endregion
    }
}
