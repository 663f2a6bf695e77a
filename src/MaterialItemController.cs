/*
 * A carryable item that registers with the game manager in Awake and unregisters in OnDestroy, so
 * GetNearestMaterialItem can find it. PickUp and Drop switch the same components in opposite
 * directions: the canPick flag, the rigidbody's kinematic mode, the box collider, navmesh carving
 * and the optional radar marker. A Rigidbody, BoxCollider and NavMeshObstacle must sit on the same
 * object, because both methods use them without null checks.
 */
using UnityEngine;
using UnityEngine.AI;

namespace GGJ2022.Prototype
{
    public class MaterialItemController : MonoBehaviour
    {
        #region - Public Variables (Serializes Field) -

        public bool canPick { get { return m_bCanPick; } }

        #endregion

        #region - Private Variables (Serializes Field) -
        
        [SerializeField] private GameObject m_hRadarCanvas = null;

        #endregion

        #region - Private Variables -

        /// <summary>
        /// Read through canPick. False hides the item from GetNearestMaterialItem.
        /// </summary>
        private bool m_bCanPick = true;

        private Rigidbody m_hRigid = null;
        private BoxCollider m_hCol = null;
        private NavMeshObstacle m_hNavObstacle = null;

        #endregion
        #region - Methods (Unity) -

        private void Awake()
        {
            m_hRigid = GetComponent<Rigidbody>();
            m_hCol = GetComponent<BoxCollider>();
            m_hNavObstacle = GetComponent<NavMeshObstacle>();

            // Registration takes effect only if the manager's instance already exists; otherwise
            // the call returns and the item is never searched.
            Global_GameManager.RegisterMaterialItem(this);
        }

        private void OnDestroy()
        {
            Global_GameManager.UnregisterMaterialItem(this);
        }

        #endregion

        #region - Methods -

        /// <summary>
        /// While carried, the kinematic body ignores physics, the disabled collider stops contacts,
        /// and turning carving off stops the item from cutting holes in the navmesh.
        /// </summary>
        public void PickUp()
        {
            m_bCanPick = false;
            m_hRigid.isKinematic = true;
            m_hCol.enabled = false;
            m_hNavObstacle.carving = false;
            if(m_hRadarCanvas)
            {
                m_hRadarCanvas.SetActive(false);
            }
        }

        /// <summary>
        /// Makes the item pickable again and turns physics, collision, carving and the radar
        /// marker back on.
        /// </summary>
        public void Drop()
        {
            m_bCanPick = true;
            m_hRigid.isKinematic = false;
            m_hCol.enabled = true;
            m_hNavObstacle.carving = true;
            if(m_hRadarCanvas)
            {
                m_hRadarCanvas.SetActive(true);
            }
        }

        #endregion
    }
}
