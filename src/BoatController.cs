/*
 * Attaches to a GameObject, but its Start and Update hooks contain no statements, so it does
 * nothing each frame.
 */
using UnityEngine;

namespace GGJ2022.Prototype
{
    public class BoatController : MonoBehaviour
    {
        #region - Methods (Unity) -

        private void Start()
        {

        }

        private void Update()
        {

        }

        #endregion
    }
}
