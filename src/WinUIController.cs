/*
 * Shows the win panel when Global_GameManager raises onGameWin, and removes the handler from that
 * static event in OnDestroy.
 */
using UnityEngine;

namespace GGJ2022.Prototype
{
    public class WinUIController : MonoBehaviour
    {
        [SerializeField] private GameObject m_hMainUI = null;

        private void Awake()
        {
            Global_GameManager.onGameWin += OnGameWin;
        }

        private void OnDestroy()
        {
            Global_GameManager.onGameWin -= OnGameWin;
        }

        private void OnGameWin() => m_hMainUI.SetActive(true);
    }
}
