/*
 * Holds the game state in one persistent instance and exposes it through static members. The first
 * instance to Awake becomes m_hInstance and survives scene loads. Static getters fall back to
 * defaults (false, 0, Player1) when no instance exists, while actions and event subscriptions go
 * through `instance`, which warns about the missing manager. Update runs a round: Escape toggles
 * pause, Tab swaps control between Player1 and Player2, and a timer calls GameOver at m_fTimeOut.
 * GameStart resets round state, while GameWin and GameOver set the end flags and fire their own
 * event before onGameEnd. Material items register themselves so GetNearestMaterialItem can search
 * them, and SendMaterial counts deliveries toward a win.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DSC.Core;

namespace GGJ2022.Prototype
{
    public class Global_GameManager : MonoBehaviour
    {
        #region - Private Variables (Serializes Field) -
        
        /// <summary>
        /// Seconds of play before a timed loss when m_bHasTimeLimit is true; the default of 300 is
        /// five minutes.
        /// </summary>
        [SerializeField] private float m_fTimeOut = 300f;

        /// <summary>
        /// m_fTimeCount accumulates scaled deltaTime, so it stops while Time.timeScale is 0.
        /// </summary>
        [Header("Debug")]
        [ReadOnlyField] [SerializeField] private float m_fTimeCount = 0f;

        #endregion

        #region - Private Variables (Static) -

        /// <summary>
        /// The single live manager, set in Awake. Every static member reads it.
        /// </summary>
        private static Global_GameManager m_hInstance = null;
        
        /// <summary>
        /// Lifecycle flags. `instance` warns only between OnAppStart and quitting, so lookups
        /// during shutdown stay silent.
        /// </summary>
        private static bool m_bAppStart = false;
        private static bool m_bAppQuit = false;

        #endregion

        #region - Private Variables (Events) -

        /// <summary>
        /// Which of the two units receives control; GameStart resets it to Player1.
        /// </summary>
        private UnitControl m_eCurrentUnitControl = UnitControl.Player1;
        private Action<UnitControl, UnitControl> m_hOnChangeUnitControl = null; // <previous, new>
        private Action m_hOnGameStart = null;
        private Action m_hOnGameEnd = null;
        private Action m_hOnGameWin = null;
        private Action m_hOnGameOver = null;
        private Action m_hOnPauseGame = null;
        private Action m_hOnResumeGame = null;

        #endregion
        #region - Private Variables -

        private bool m_bIsGameStart = false;
        private bool m_bIsGameEnd = false;
        private bool m_bIsPauseGame = false;

        /// <summary>
        /// Gates the Tab swap in Update. GameStart sets it back to true.
        /// </summary>
        private bool m_bCanChangeCharacter = true;

        /// <summary>
        /// Items that registered in their own Awake and unregister in OnDestroy.
        /// </summary>
        private List<MaterialItemController> m_lstMaterialItem = new List<MaterialItemController>();
        /// <summary>
        /// Deliveries made this round. GameStart resets it and SendMaterial increments it.
        /// </summary>
        private int m_nMaterialItemCount = 0;

        private bool m_bHasTimeLimit = true;
        private bool m_bHasSpawnEnemy = true;

        #endregion

        #region - Getter / Setter -

        /// <summary>
        /// Warns only while the app is running and not quitting, but returns null either way.
        /// Callers must still null-check the result.
        /// </summary>
        private static Global_GameManager instance
        {
            get
            {
                if(m_hInstance == null && m_bAppStart && !m_bAppQuit)
                {
                    Debug.LogWarning("Don't have Global_GameManager in scene.");
                }
                return m_hInstance;
            }
        }

        public static UnitControl currentUnitControl
        {
            get
            {
                return (m_hInstance == null) ? UnitControl.Player1 : m_hInstance.m_eCurrentUnitControl;
            }
        }

        /// <summary>
        /// Adding goes through `instance` and can warn, while removing reads m_hInstance silently,
        /// so unsubscribing during teardown logs nothing. A subscription made while no manager
        /// exists is dropped, not deferred. The other events below follow the same pattern.
        /// </summary>
        public static event Action<UnitControl, UnitControl> onChangeUnitControl
        {
            add
            {
                if(instance == null)
                {
                    return;
                }
                m_hInstance.m_hOnChangeUnitControl += value;
            }
            remove
            {
                if(m_hInstance == null)
                {
                    return;
                }
                m_hInstance.m_hOnChangeUnitControl -= value;
            }
        }

        public static event Action onGameStart
        {
            add
            {
                if(instance == null)
                {
                    return;
                }
                m_hInstance.m_hOnGameStart += value;
            }
            remove
            {
                if(m_hInstance == null)
                {
                    return;
                }
                m_hInstance.m_hOnGameStart -= value;
            }
        }

        public static event Action onGameEnd
        {
            add
            {
                if(instance == null)
                {
                    return;
                }
                m_hInstance.m_hOnGameEnd += value;
            }
            remove
            {
                if(m_hInstance == null)
                {
                    return;
                }
                m_hInstance.m_hOnGameEnd -= value;
            }
        }

        public static event Action onGameWin
        {
            add
            {
                if(instance == null)
                {
                    return;
                }
                m_hInstance.m_hOnGameWin += value;
            }
            remove
            {
                if(m_hInstance == null)
                {
                    return;
                }
                m_hInstance.m_hOnGameWin -= value;
            }
        }

        public static event Action onGameOver
        {
            add
            {
                if(instance == null)
                {
                    return;
                }
                m_hInstance.m_hOnGameOver += value;
            }
            remove
            {
                if(m_hInstance == null)
                {
                    return;
                }
                m_hInstance.m_hOnGameOver -= value;
            }
        }

        public static event Action onPauseGame
        {
            add
            {
                if(instance == null)
                {
                    return;
                }
                m_hInstance.m_hOnPauseGame += value;
            }
            remove
            {
                if(m_hInstance == null)
                {
                    return;
                }
                m_hInstance.m_hOnPauseGame -= value;
            }
        }

        public static event Action onResumeGame
        {
            add
            {
                if(instance == null)
                {
                    return;
                }
                m_hInstance.m_hOnResumeGame += value;
            }
            remove
            {
                if(m_hInstance == null)
                {
                    return;
                }
                m_hInstance.m_hOnResumeGame -= value;
            }
        }

        public static bool isGameStart
        {
            get
            {
                return (m_hInstance == null) ? false : m_hInstance.m_bIsGameStart;
            }
        }

        public static bool isGameEnd
        {
            get
            {
                return (m_hInstance == null) ? false : m_hInstance.m_bIsGameEnd;
            }
        }

        public static bool isPauseGame
        {
            get
            {
                return (m_hInstance == null) ? false : m_hInstance.m_bIsPauseGame;
            }
        }

        /// <summary>
        /// The getter returns false without a manager, and the setter then does nothing without a
        /// warning.
        /// </summary>
        public static bool canChangeCharacter
        {
            get
            {
                return (m_hInstance == null) ? false : m_hInstance.m_bCanChangeCharacter;
            }
            set
            {
                if(m_hInstance == null)
                {
                    return;
                }
                m_hInstance.m_bCanChangeCharacter = value;
            }
        }

        public static bool hasTimelimit
        {
            get
            {
                return (m_hInstance == null) ? false : m_hInstance.m_bHasTimeLimit;
            }
            set
            {
                if(instance == null)
                {
                    return;
                }
                m_hInstance.m_bHasTimeLimit = value;
            }
        }

        /// <summary>
        /// When no manager exists the getter returns false, which makes EnemyController destroy
        /// every enemy in its Awake.
        /// </summary>
        public static bool hasSpawnEnemy
        {
            get
            {
                return (m_hInstance == null) ? false : m_hInstance.m_bHasSpawnEnemy;
            }
            set
            {
                if(instance == null)
                {
                    return;
                }
                m_hInstance.m_bHasSpawnEnemy = value;
            }
        }

        public static float timeOut
        {
            get
            {
                return (m_hInstance == null) ? 0f : m_hInstance.m_fTimeOut;
            }
        }

        public static float timeCount
        {
            get
            {
                return (m_hInstance == null) ? 0f : m_hInstance.m_fTimeCount;
            }
        }

        #endregion
        #region - Methods (Unity) -

        /// <summary>
        /// A duplicate destroys only this component, not its GameObject. It returns before
        /// subscribing to quitting and before DontDestroyOnLoad.
        /// </summary>
        private void Awake()
        {
            if(m_hInstance == null)
            {
                m_hInstance = this;
            }
            else if(m_hInstance != this)
            {
                Destroy(this);
                return;
            }

            Application.quitting += OnAppQuit;

            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Runs before the first scene loads, so the flags are set before any Awake reads them
        /// through `instance`.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void OnAppStart()
        {
            m_bAppStart = true;
            m_bAppQuit = false;
        }

        private void OnAppQuit()
        {
            // Unsubscribes itself so the handler runs only once.
            Application.quitting -= OnAppQuit;

            m_bAppStart = false;
            m_bAppQuit = true;
        }

        private void Update()
        {
            // Input and the timer act only during a running round. GameWin and GameOver clear
            // m_bIsGameStart, so this block stops the frame after the game ends.
            if(m_bIsGameStart && !m_bIsGameEnd)
            {
                if(Input.GetKeyDown(KeyCode.Escape))
                {
                    // The flag is flipped first to choose the branch; PauseGame and ResumeGame
                    // then set it again to the same value.
                    m_bIsPauseGame = !m_bIsPauseGame;
                    if(m_bIsPauseGame)
                    {
                        PauseGame();
                    }
                    else
                    {
                        ResumeGame();
                    }
                }

                if(m_bCanChangeCharacter && Input.GetKeyDown(KeyCode.Tab))
                {
                    ChangeUnitControl((m_eCurrentUnitControl == UnitControl.Player1) ? UnitControl.Player2 : UnitControl.Player1);
                }

                if(m_bHasTimeLimit)
                {
                    // Adds real frame time unless paused. At 60 fps a 300 s limit takes about
                    // 18000 frames.
                    m_fTimeCount += Time.deltaTime;
                    if(m_fTimeCount >= m_fTimeOut)
                    {
                        GameOver();
                    }
                }
            }
        }

        #endregion

        #region - Methods (Static) -

        public static void ChangeUnitControl(UnitControl eUnit)
        {
            // Setting the unit that is already active fires no event.
            if(instance == null || m_hInstance.m_eCurrentUnitControl == eUnit)
            {
                return;
            }
            UnitControl ePreviousUnitControl = m_hInstance.m_eCurrentUnitControl;
            m_hInstance.m_eCurrentUnitControl = eUnit;
            m_hInstance.m_hOnChangeUnitControl?.Invoke(ePreviousUnitControl, eUnit);
        }

        public static void GameStart()
        {
            if(instance == null)
            {
                return;
            }

            m_hInstance.m_bCanChangeCharacter = true;
            m_hInstance.m_eCurrentUnitControl = UnitControl.Player1;

            m_hInstance.m_fTimeCount = 0f;

            m_hInstance.m_bIsGameStart = true;
            m_hInstance.m_bIsGameEnd = false;

            m_hInstance.m_nMaterialItemCount = 0;

            // Fired after all round fields are reset, so handlers read fresh values.
            m_hInstance.m_hOnGameStart?.Invoke();
        }

        public static void GameWin()
        {
            if(instance == null)
            {
                return;
            }

            // The flags are set before the events, so handlers already see isGameEnd as true. The
            // win event fires before onGameEnd.
            m_hInstance.m_bIsGameStart = false;
            m_hInstance.m_bIsGameEnd = true;

            m_hInstance.m_hOnGameWin?.Invoke();
            m_hInstance.m_hOnGameEnd?.Invoke();
        }

        public static void GameOver()
        {
            if(instance == null)
            {
                return;
            }

            m_hInstance.m_bIsGameStart = false;
            m_hInstance.m_bIsGameEnd = true;

            m_hInstance.m_hOnGameOver?.Invoke();
            m_hInstance.m_hOnGameEnd?.Invoke();
        }

        public static void PauseGame()
        {
            if(instance == null)
            {
                return;
            }

            // A timeScale of 0 makes scaled deltaTime 0, which freezes the round timer. Update
            // still runs, so Escape can resume the game.
            Time.timeScale = 0f;
            m_hInstance.m_bIsPauseGame = true;
            m_hInstance.m_hOnPauseGame?.Invoke();
        }

        public static void ResumeGame()
        {
            if(instance == null)
            {
                return;
            }

            Time.timeScale = 1f;
            m_hInstance.m_bIsPauseGame = false;
            m_hInstance.m_hOnResumeGame?.Invoke();
        }

        public static void SendMaterial()
        {
            if(instance == null || m_hInstance.m_bIsGameEnd)
            {
                return;
            }

            // The count is checked only after the end guard above.
            m_hInstance.m_nMaterialItemCount++;
            // Three deliveries win the game; deliveries after the end are not counted.
            if(m_hInstance.m_nMaterialItemCount >= 3)
            {
                GameWin();
            }
        }

        /// <summary>
        /// Null items are ignored and duplicates are not checked, so registering twice adds two
        /// entries.
        /// </summary>
        public static void RegisterMaterialItem(MaterialItemController hMaterial)
        {
            if(instance == null || hMaterial == null)
            {
                return;
            }

            m_hInstance.m_lstMaterialItem.Add(hMaterial);
        }

        public static void UnregisterMaterialItem(MaterialItemController hMaterial)
        {
            if(m_hInstance == null)
            {
                return;
            }

            // List.Remove drops only the first matching entry and does nothing if the item is
            // absent.
            m_hInstance.m_lstMaterialItem.Remove(hMaterial);
        }

        /// <summary>
        /// Linear scan for the closest pickable item; it returns null when the list is empty or no
        /// item can be picked.
        /// </summary>
        public static MaterialItemController GetNearestMaterialItem(Vector3 vPosition)
        {
            if(instance == null)
            {
                return null;
            }

            MaterialItemController hResult = null;
            // Sentinel distance: an item farther away than this is never chosen.
            float fNearestDistance = 1000000000f;

            foreach(var hMaterialItem in m_hInstance.m_lstMaterialItem)
            {
                // Skips destroyed items, which compare equal to null in Unity, and items currently
                // carried.
                if(hMaterialItem == null || !hMaterialItem.canPick)
                {
                    continue;
                }

                float fDistance = Vector3.Distance(vPosition, hMaterialItem.transform.position);
                // The strict comparison means a tie keeps the item registered earlier.
                if(fNearestDistance > fDistance)
                {
                    fNearestDistance = fDistance;
                    hResult = hMaterialItem;
                }
            }

            return hResult;
        }

        #endregion
    }
}
