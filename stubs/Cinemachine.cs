// Stand-in for Unity's Cinemachine package: not Cinemachine, only the members that the game calls,
// as plain state. No camera is driven by it.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCameraBase : MonoBehaviour
    {
        public Transform Follow { get; set; }
    }

    public class CinemachineCollider : MonoBehaviour
    {
        public LayerMask m_CollideAgainst = 1;
    }
}
