/*
 * Keeps this camera above the follow target on the X and Z axes while holding its own height. It
 * runs in LateUpdate, after Update-time movement.
 */
using UnityEngine;

namespace GGJ2022.Prototype
{
    public class RadarCameraController : MonoBehaviour
    {
        [SerializeField] private Transform m_hFollowTarget = null;

        private void LateUpdate()
        {
            Vector3 v3Pos = m_hFollowTarget.position;
            v3Pos.y = transform.position.y;

            transform.position = v3Pos;
        }
    }
}
