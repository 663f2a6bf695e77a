/*
 * Moves an enemy around a looping list of waypoints with a NavMeshAgent, and switches it to
 * chasing a player once a sight trigger reports one. The public On... methods receive the
 * GameObject that touched a trigger. The sight pair accepts only standing players, the
 * crouch-sight pair accepts only crouching ones, and the front trigger ends the game on contact.
 * All of them share m_hPlayerInSight. Each frame, UpdateMovement feeds the animator a speed and
 * then either re-targets the player or advances the patrol. In Awake the enemy destroys itself
 * when hasSpawnEnemy is false, which is also the result when no game manager exists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using DSC.Core;

namespace GGJ2022.Prototype
{
    public class EnemyController : MonoBehaviour
    {
        #region - Private Variables (Serializes Field) -

        /// <summary>
        /// Patrol route, visited in list order and wrapped back to index 0. An empty list stops all
        /// navigation, though the animator speed is still updated.
        /// </summary>
        [SerializeField] private List<WaypointController> m_lstWaypoint = new List<WaypointController>();
        [SerializeField] private Animator m_hAnimator = null;
        [Header("Debug")]
        [ReadOnlyField] [SerializeField] private int m_nCurrentWaypointIndex = 0;

        #endregion
        #region - Private Variables -

        private NavMeshAgent m_hNavAgent = null;
        private float m_fMoveToWaypointStartTime = 0f;
        /// <summary>
        /// True while heading to a waypoint. False makes the next patrol update issue a fresh
        /// destination.
        /// </summary>
        private bool m_bMovingToWaypoint = false;

        /// <summary>
        /// Player currently being chased. Null means the enemy patrols.
        /// </summary>
        private PlayerController m_hPlayerInSight = null;

        // Animator
        private Vector3 m_vPreviousPos = Vector3.zero;

        #endregion
        #region - Methods (Unity) -

        private void Awake()
        {
            // The NavMeshAgent must be on the same object; ChasingPlayer and StartMoveToWaypoint
            // use it without a null check.
            m_hNavAgent = GetComponent<NavMeshAgent>();

            if (!Global_GameManager.hasSpawnEnemy)
            {
                Destroy(gameObject);
            }
        }

        private void Update()
        {
            UpdateMovement();
        }

        #endregion

        #region - Methods -
        
        /// <summary>
        /// Any object carrying PlayerController that hits the front trigger loses the game. Once
        /// the game has ended, further contacts are ignored.
        /// </summary>
        public void OnFrontTriggerEnter(GameObject hGO)
        {
            if(Global_GameManager.isGameEnd)
            {
                return;
            }

            if(hGO.TryGetComponent<PlayerController>(out var hPlayer))
            {
                Global_GameManager.GameOver();
            }
        }

        public void OnFrontTriggerExit(GameObject hGO)
        {

        }

        /// <summary>
        /// First come, first kept: while a player is held, later reports return early. This trigger
        /// only accepts players who are not crouching.
        /// </summary>
        public void OnSightStay(GameObject hGO)
        {
            if(Global_GameManager.isGameEnd || m_hPlayerInSight)
            {
                return;
            }

            if(hGO.TryGetComponent<PlayerController>(out var hPlayer) && !hPlayer.crouching)
            {
                m_hPlayerInSight = hPlayer;
            }
        }

        /// <summary>
        /// Clears the target only if it is the same player. Crouching is not checked, so leaving
        /// this trigger also drops a player spotted by the crouch sight.
        /// </summary>
        public void OnSightExit(GameObject hGO)
        {
            if(hGO.TryGetComponent<PlayerController>(out var hPlayer) && m_hPlayerInSight == hPlayer)
            {
                m_hPlayerInSight = null;
            }
        }

        public void OnSightCrouchStay(GameObject hGO)
        {
            if(Global_GameManager.isGameEnd || m_hPlayerInSight)
            {
                return;
            }

            if(hGO.TryGetComponent<PlayerController>(out var hPlayer) && hPlayer.crouching)
            {
                m_hPlayerInSight = hPlayer;
            }
        }

        /// <summary>
        /// Clears the target only if the player is still crouching. A player who stands up inside
        /// this trigger keeps being chased until OnSightExit.
        /// </summary>
        public void OnSightCrouchExit(GameObject hGO)
        {
            if(hGO.TryGetComponent<PlayerController>(out var hPlayer) && m_hPlayerInSight == hPlayer && hPlayer.crouching)
            {
                m_hPlayerInSight = null;
            }
        }

        private void UpdateMovement()
        {
            if(m_hAnimator)
            {
                // Speed is displacement per second. For example, 0.05 units moved in 0.0167 s
                // gives about 3 units/s. When deltaTime is 0 (game paused), the raw displacement
                // is sent instead.
                float fMoveSpeed = (transform.position - m_vPreviousPos).magnitude;
                
                if(Time.deltaTime > 0f)
                {
                    fMoveSpeed /= Time.deltaTime;
                }
                m_hAnimator.SetFloat("MoveSpeed", fMoveSpeed);
            }

            m_vPreviousPos = transform.position;

            if(m_lstWaypoint.Count <= 0)
            {
                return;
            }

            // Chasing takes priority. Clearing m_bMovingToWaypoint means that when the player is
            // lost, the patrol restarts toward the same waypoint index.
            if(m_hPlayerInSight)
            {
                if(m_bMovingToWaypoint)
                {
                    StartChasePlayer();
                }

                ChasingPlayer();

                return;
            }

            if(!m_bMovingToWaypoint)
            {
                StartMoveToWaypoint();
            }
            else
            {
                if(CheckReachDestination())
                {
                    ReachDestination();
                }
            }
        }

        private void StartChasePlayer()
        {
            m_bMovingToWaypoint = false;
        }
        
        private void ChasingPlayer()
        {
            // The destination is reset every frame so the agent follows a moving player.
            m_hNavAgent.SetDestination(m_hPlayerInSight.transform.position);
        }

        private void StartMoveToWaypoint()
        {
            m_bMovingToWaypoint = true;
            m_fMoveToWaypointStartTime = Time.time;
            m_hNavAgent.SetDestination(m_lstWaypoint[m_nCurrentWaypointIndex].transform.position);
        }

        private void ReachDestination()
        {
            // Advances and wraps the index; with 3 waypoints the order is 0, 1, 2, 0.
            m_nCurrentWaypointIndex++;
            if(m_nCurrentWaypointIndex >= m_lstWaypoint.Count)
            {
                m_nCurrentWaypointIndex = 0;
            }
            
            StartMoveToWaypoint();
        }

        private bool CheckReachDestination()
        {
            // remainingDistance can read 0 before a freshly requested path is computed, so a
            // pending path never counts as arrival.
            return !m_hNavAgent.pathPending && m_hNavAgent.remainingDistance <= m_hNavAgent.stoppingDistance;
        }

        #endregion
    }
}
