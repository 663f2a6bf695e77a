/*
 * Forwards the global pause and resume events to UnityEvents configured in the inspector. Resume
 * is a public entry point, for example for a button, that asks Global_GameManager to resume.
 */
using UnityEngine;
using UnityEngine.Events;

namespace GGJ2022.Prototype
{
    public class PauseUIController : MonoBehaviour
    {
        [SerializeField] private UnityEvent m_hOnPauseGame = null;
        [SerializeField] private UnityEvent m_hOnResumeGame = null;

        private void Awake()
        {
            Global_GameManager.onPauseGame += OnPauseGame;
            Global_GameManager.onResumeGame += OnResumeGame;
        }

        private void OnDestroy()
        {
            Global_GameManager.onPauseGame -= OnPauseGame;
            Global_GameManager.onResumeGame -= OnResumeGame;
        }

        public void Resume() => Global_GameManager.ResumeGame();

        private void OnPauseGame()
        {
            // The null-conditional call skips an event field that was left unassigned.
            m_hOnPauseGame?.Invoke();
        }

        private void OnResumeGame()
        {
            m_hOnResumeGame?.Invoke();
        }
    }
}
