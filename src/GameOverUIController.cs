/*
 * Shows the game-over panel when Global_GameManager raises onGameOver. It subscribes in Awake and
 * unsubscribes in OnDestroy, so a destroyed instance is no longer called.
 */
using UnityEngine;

namespace GGJ2022.Prototype
{
    public class GameOverUIController : MonoBehaviour
    {
        [SerializeField] private GameObject m_hMainUI = null;

        private void Awake()
        {
            Global_GameManager.onGameOver += OnGameOver;
        }

        private void OnDestroy()
        {
            Global_GameManager.onGameOver -= OnGameOver;
        }

        private void OnGameOver() => m_hMainUI.SetActive(true);
    }
}
