/*
 * Trigger volume that ends the game with a loss when any object carrying PlayerController enters
 * it, ignoring entries once the game has ended.
 */
using UnityEngine;

namespace GGJ2022.Prototype
{
    public class GameOverZoneController : MonoBehaviour
    {
        #region - Methods (Unity) -

        private void OnTriggerEnter(Collider other)
        {
            if(Global_GameManager.isGameEnd)
            {
                return;
            }

            if(other.TryGetComponent<PlayerController>(out var hPlayer))
            {
                Global_GameManager.GameOver();
            }
        }

        #endregion
    }
}
