/*
 * Moves and controls one of two characters, chosen by m_eUnit, and only the instance whose unit
 * equals Global_GameManager.currentUnitControl reads keys or walks. Awake detaches the cameras,
 * subscribes to the static global events and, for the current unit, starts the game. Each Update
 * runs UpdateInput before UpdateMovement. The front-trigger callbacks record a boat or a pickable
 * material item ahead, which E then uses to pick the item up or deliver it. Player2 alone can
 * toggle the flashlight and a meditation mode that swaps layers, materials, camera culling and
 * collider settings, and restores them on the next toggle.
 */
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;

namespace GGJ2022.Prototype
{
    public enum UnitControl
    {
        Player1,
        Player2
    }

    public class PlayerController : MonoBehaviour
    {
        /// <summary>
        /// The Min attribute keeps every speed at least 0.1 in the inspector.
        /// </summary>
        [SerializeField, Min(0.1f)] private float m_fWalkSpeed = 5.0f;
        [SerializeField, Min(0.1f)] private float m_fRunSpeed = 10.0f;
        [SerializeField, Min(0.1f)] private float m_fCrouchSpeed = 3.0f;
        [SerializeField] private Transform m_hHoldItemPos = null;
        [SerializeField] private Transform m_hLookAtTarget = null;
        [SerializeField] private Transform m_hMainCMStartPos = null;
        [SerializeField] private CinemachineVirtualCameraBase m_hMainCM = null;
        [SerializeField] private Light m_hFlashlight = null;

        /// <summary>
        /// This instance's unit is compared with currentUnitControl to decide whether it reads
        /// input, owns the virtual camera and starts the game.
        /// </summary>
        [SerializeField] private UnitControl m_eUnit = UnitControl.Player1;
        /// <summary>
        /// This mask is assigned to the main camera while meditating and replaced by the saved mask
        /// on exit.
        /// </summary>
        [SerializeField] private LayerMask m_eMeditateCullingLayer;
        [SerializeField] private Material m_hMeditateMaterial = null;
        [SerializeField] private SkinnedMeshRenderer[] m_arrBody = null;
        [SerializeField] private Transform m_hGhost = null;
        [SerializeField] private Animator m_hAnimator = null;

        private CharacterController m_hCharacter = null;
        private Camera m_hMainCamera = null;

        private bool m_bLockCursor = false;

        private MaterialItemController m_hMaterialController = null;
        /// <summary>
        /// Body materials are saved in m_arrBody order, skipping null entries, and restored by
        /// index when meditation ends. The list is then cleared so the next entry starts from
        /// empty.
        /// </summary>
        private List<Material> m_lstOriginalMaterial = new List<Material>();
        private bool m_bHoldingMaterial = false;
        private bool m_bBoatInFront = false;
        private bool m_bCrouching = false;
        private bool m_bMeditating = false;
        /// <summary>
        /// The fields from here to m_eOriginalCMColAgainst hold values captured on entering
        /// meditation, so leaving can put them back.
        /// </summary>
        private int m_nOriginalLayer = 0;
        private int m_nOriginalCMLayer = 0;
        private int m_nOriginalCullingLayer = 0;
        private LayerMask m_eOriginalCMColAgainst = 0;

        public bool crouching { get => m_bCrouching; }

        #region MonoBehaviours
        private void Awake()
        {
            m_hCharacter = GetComponent<CharacterController>();
            if (m_hAnimator == null) m_hAnimator = GetComponent<Animator>();

            m_hMainCamera = Camera.main;
            // The camera and the virtual camera are unparented so they no longer inherit the
            // player's transform. The virtual camera follows the player through Follow instead.
            if (m_hMainCamera)
                m_hMainCamera.transform.SetParent(null);

            if (m_hMainCM)
            {
                m_hMainCM.Follow = transform;
                m_hMainCM.transform.SetParent(null);
            }


            LockCursor(true);

            Global_GameManager.onChangeUnitControl += OnChangeUnitControl;
            Global_GameManager.onPauseGame += OnPauseGame;
            Global_GameManager.onResumeGame += OnResumeGame;
            Global_GameManager.onGameEnd += OnGameEnd;

            // Only the currently controlled unit calls GameStart, so the instance for the other
            // unit does not also start the game.
            if (m_eUnit == Global_GameManager.currentUnitControl)
                Global_GameManager.GameStart();
        }

        private void OnDestroy()
        {
            Global_GameManager.onChangeUnitControl -= OnChangeUnitControl;
            Global_GameManager.onPauseGame -= OnPauseGame;
            Global_GameManager.onResumeGame -= OnResumeGame;
            Global_GameManager.onGameEnd -= OnGameEnd;
        }

        private void Update()
        {
            UpdateInput();
            UpdateMovement();
        }
        #endregion // MonoBehaviours

        #region Events
        private void OnResumeGame() => LockCursor(true);
        private void OnPauseGame() => LockCursor(false);

        private void OnGameEnd()
        {
            // Only the controlled unit frees the cursor when the game ends.
            if (m_eUnit != Global_GameManager.currentUnitControl) return;

            LockCursor(false);
        }

        /// <summary>
        /// When this unit becomes controlled, its virtual camera is activated, and both the real
        /// and the virtual camera jump to the start point if one is set. When this unit was the
        /// previous one, the virtual camera is deactivated. Any other unit is left untouched.
        /// </summary>
        private void OnChangeUnitControl(UnitControl ePreviousUnit, UnitControl eUnit)
        {
            if (!m_hMainCM) return;

            if (m_eUnit == eUnit)
            {
                if (m_hMainCMStartPos)
                {
                    m_hMainCamera.transform.position = m_hMainCMStartPos.position;
                    m_hMainCM.transform.position = m_hMainCMStartPos.position;
                }
                m_hMainCM.gameObject.SetActive(true);
            }
            else if (m_eUnit == ePreviousUnit)
                m_hMainCM.gameObject.SetActive(false);
        }

        public void OnFrontTriggerEnter(GameObject hGO)
        {
            if (hGO.TryGetComponent(out BoatController hBoat))
                m_bBoatInFront = true;


            // An item is remembered only for Player2, only when none is already remembered, and
            // only if it can be picked, so the first eligible item to enter is kept.
            if (!m_hMaterialController && m_eUnit == UnitControl.Player2)
                if (hGO.TryGetComponent(out MaterialItemController hMatController))
                    if (hMatController.canPick)
                        m_hMaterialController = hMatController;
        }

        public void OnFrontTriggerExit(GameObject hGO)
        {
            if (hGO.TryGetComponent(out BoatController hBoat))
                m_bBoatInFront = false;

            // The reference is cleared only when the object leaving is the one remembered, so
            // other items passing through do not drop it.
            if (hGO.TryGetComponent(out MaterialItemController hMatController))
                if (m_hMaterialController == hMatController)
                    m_hMaterialController = null;
        }
        #endregion

        private void UpdateInput()
        {
            // This local function handles Player2's extra keys. It is called only after the
            // game-end and control checks below.
            void UpdateInputPlayer2()
            {
                if (m_eUnit != UnitControl.Player2) return;

                if (!m_bMeditating && Input.GetKeyDown(KeyCode.F))
                    m_hFlashlight.gameObject.SetActive(!m_hFlashlight.gameObject.activeSelf);


                // Space toggles meditation but is ignored while a material is held, so a carried
                // item never coexists with the meditation state.
                if (Input.GetKeyDown(KeyCode.Space) && !m_bHoldingMaterial)
                {
                    m_bMeditating = !m_bMeditating;

                    if (m_bMeditating)
                    {
                        int nLayer = LayerMask.NameToLayer("Meditate");
                        m_nOriginalLayer = this.gameObject.layer;
                        m_nOriginalCMLayer = m_hMainCM.gameObject.layer;
                        this.gameObject.layer = nLayer;
                        m_hMainCM.gameObject.layer = nLayer;

                        foreach (SkinnedMeshRenderer hBody in m_arrBody)
                        {
                            if (hBody == null) continue;

                            hBody.gameObject.layer = nLayer;
                            // Each non-null body gets the meditation layer and material. The
                            // original material is stored first, so the restore loop can match it
                            // by position.
                            m_lstOriginalMaterial.Add(hBody.material);
                            hBody.material = m_hMeditateMaterial;
                        }

                        m_nOriginalCullingLayer = m_hMainCamera.cullingMask;
                        m_hMainCamera.cullingMask = m_eMeditateCullingLayer;
                        // The main camera shows only the meditation culling layers over a
                        // solid-colour background.
                        m_hMainCamera.clearFlags = CameraClearFlags.SolidColor;

                        var hColAgainst = m_hMainCM.GetComponentInChildren<CinemachineCollider>();
                        if (hColAgainst)
                        {
                            m_eOriginalCMColAgainst = hColAgainst.m_CollideAgainst;
                            // Setting the mask to 0 makes the Cinemachine collider test no layers
                            // while meditating. The previous mask is restored on exit.
                            hColAgainst.m_CollideAgainst = 0;
                        }

                        Global_GameManager.canChangeCharacter = false;


                        if (m_hGhost)
                        {
                            // The ghost is placed along the direction to the nearest material
                            // item, at most 10 units away. Example: an item 25 units away puts the
                            // ghost 10 units toward it, while an item 4 units away puts the ghost
                            // on the item. With no item, the ghost is not shown.
                            MaterialItemController hNearItem = Global_GameManager.GetNearestMaterialItem(transform.position);
                            if (hNearItem)
                            {
                                var v3Direction = (hNearItem.transform.position - transform.position).normalized;
                                float fDistance = Vector3.Distance(transform.position, hNearItem.transform.position);
                                if (fDistance > 10.0f)
                                    fDistance = 10.0f;

                                m_hGhost.transform.position = transform.position + (v3Direction * fDistance);

                                m_hGhost.gameObject.SetActive(true);
                            }
                        }
                        if (m_hAnimator)
                            m_hAnimator.SetBool("Meditate", true);
                    }
                    else
                    {
                        this.gameObject.layer = m_nOriginalLayer;
                        m_hMainCM.gameObject.layer = m_nOriginalCMLayer;

                        // nIdx advances only for non-null bodies, which mirrors the Add order
                        // above, so each body gets back its own material.
                        int nIdx = 0;
                        foreach (SkinnedMeshRenderer hBody in m_arrBody)
                        {
                            if (hBody == null) continue;

                            hBody.gameObject.layer = m_nOriginalLayer;
                            hBody.material = m_lstOriginalMaterial[nIdx++];
                        }
                        m_lstOriginalMaterial.Clear();

                        m_hMainCamera.cullingMask = m_nOriginalCullingLayer;
                        m_hMainCamera.clearFlags = CameraClearFlags.Skybox;

                        var hColAgainst = m_hMainCM.GetComponentInChildren<CinemachineCollider>();
                        if (hColAgainst)
                            hColAgainst.m_CollideAgainst = m_eOriginalCMColAgainst;


                        if (m_hGhost)
                            m_hGhost.gameObject.SetActive(false);

                        if (m_hAnimator)
                            m_hAnimator.SetBool("Meditate", false);

                        Global_GameManager.canChangeCharacter = true;
                    }
                }
            }

            // The meditation keys are handled before the m_bMeditating return, so Space can still
            // end meditation while E and the other actions are blocked.
            if (Global_GameManager.isGameEnd) return;
            if (m_eUnit != Global_GameManager.currentUnitControl) return;
            UpdateInputPlayer2();
            if (m_bMeditating) return;

            // With E, a free hand picks up the remembered item if it still can be picked. A held
            // item is delivered only when a boat is in front: it is destroyed and reported through
            // SendMaterial.
            if (Input.GetKeyDown(KeyCode.E))
            {
                if (!m_bHoldingMaterial)
                {
                    if (m_hMaterialController && m_hMaterialController.canPick)
                    {
                        m_bHoldingMaterial = true;
                        m_hMaterialController.PickUp();

                        // The item snaps to the hold point and is then parented to the player, so
                        // it moves with the player until delivery.
                        m_hMaterialController.transform.position = m_hHoldItemPos.position;
                        m_hMaterialController.transform.SetParent(transform);

                        // Picking up cancels crouching. While an item is held, the crouch toggle
                        // is blocked and the speed is forced to crouch speed.
                        m_bCrouching = false;

                        if (m_hAnimator)
                            m_hAnimator.SetBool("Carry", true);
                    }
                }
                else
                {
                    if (m_bBoatInFront)
                    {
                        m_bHoldingMaterial = false;

                        Destroy(m_hMaterialController.gameObject);
                        Global_GameManager.SendMaterial();

                        if (m_hAnimator)
                            m_hAnimator.SetBool("Carry", false);
                    }
                }
            }
        }

        private void UpdateMovement()
        {
            Vector2 v2Input = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));

            // Input is zeroed rather than returned from, so an inactive or meditating unit still
            // falls under gravity and updates its animator.
            if (m_eUnit != Global_GameManager.currentUnitControl || m_bMeditating)
                v2Input = Vector2.zero;
            else
            {
                if (!m_bHoldingMaterial && !m_bMeditating && Input.GetKeyDown(KeyCode.C))
                    m_bCrouching = !m_bCrouching;
            }


            // Camera forward and right are flattened to the XZ plane and normalised, so movement
            // is relative to the view direction but stays horizontal.
            Vector3 v3CamForward = Camera.main.transform.forward;
            Vector3 v3CamRight = Camera.main.transform.right;

            v3CamForward.y = 0.0f;
            v3CamRight.y = 0.0f;
            v3CamForward.Normalize();
            v3CamRight.Normalize();

            Vector3 v3MoveVec = (v2Input.y * v3CamForward) + (v2Input.x * v3CamRight);

            float fSpeed = m_fWalkSpeed;
            bool bRun = Input.GetKey(KeyCode.LeftShift);
            // Speed changes only while moving. Holding Shift selects run speed and cancels crouch.
            // Otherwise crouch or walk speed applies.
            if (v3MoveVec != Vector3.zero)
            {
                if (bRun)
                {
                    fSpeed = m_fRunSpeed;
                    m_bCrouching = false;
                }
                else
                {
                    if (m_bCrouching)
                    {
                        fSpeed = m_fCrouchSpeed;
                    }
                    else
                    {
                        fSpeed = m_fWalkSpeed;
                    }
                }
            }

            // Carrying overrides the speed chosen above. bRun is cleared here so the animator does
            // not play the run state.
            if (m_bHoldingMaterial)
            {
                fSpeed = m_fCrouchSpeed;
                bRun = false;
            }

            v3MoveVec *= fSpeed;

            // The full gravity vector is added before the deltaTime scaling, so an airborne
            // character falls at a constant speed equal to gravity's magnitude, about 9.81 units
            // per second with the default gravity.
            if (!m_hCharacter.isGrounded)
                v3MoveVec += Physics.gravity;

            if (m_hAnimator)
            {
                Vector3 v3HorizontalMoveVec = v3MoveVec;
                v3HorizontalMoveVec.y = 0.0f;
                // MoveSpeed is the horizontal speed in units per second before the deltaTime
                // scaling. For example, walking gives 5 and running gives 10 with the default
                // speeds.
                float fMoveSpeed = v3HorizontalMoveVec.magnitude;

                m_hAnimator.SetFloat("MoveSpeed", fMoveSpeed);
                m_hAnimator.SetBool("Run", bRun);
                m_hAnimator.SetBool("Crouch", m_bCrouching);
            }

            v3MoveVec *= Time.deltaTime;
            m_hCharacter.Move(v3MoveVec);

            // Facing uses only the horizontal step, so standing still or falling keeps the current
            // rotation.
            v3MoveVec.y = 0.0f;
            if (v3MoveVec != Vector3.zero)
                transform.rotation = Quaternion.LookRotation(v3MoveVec, Vector3.up);
        }


        /// <summary>
        /// Locking hides the cursor and pins it to the window centre. Unlocking frees the cursor
        /// and shows it.
        /// </summary>
        private void LockCursor(bool bLock)
        {
            if (bLock)
            {
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;
            }
            else
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }

            m_bLockCursor = bLock;
        }
    }
}
