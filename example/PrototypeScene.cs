/*
 * Builds the prototype's whole scene in code and drives it frame by frame from typed lines. The
 * constructor first starts the engine host, then makes every root inactive through Root, which
 * queues it in m_lstWakeOrder. Components get their serialized fields by reflection through Set,
 * and UI events and trigger relays are wired to the controllers' handlers. Only at the end are the
 * roots activated in creation order, so no Awake or OnEnable sees an unset reference. Play turns a
 * line into UI calls or keyed frames, Status reports one line of state, and Unload clears the
 * engine for another scene.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using TMPro;
using Cinemachine;

namespace GGJ2022.Prototype.Example
{
    /// <summary>
    /// The prototype's scene, as its scene file would hold it: every object is set up while
    /// inactive, its serialized fields set as the inspector would, then woken in the scene's order.
    /// Lines of typed frames play it. The layout (x to the right, z ahead, y up) is in README.md.
    /// </summary>
    public class PrototypeScene
    {
        public readonly PlayerController player1, player2;
        public readonly EnemyController enemy;
        public readonly List<MaterialItemController> materials = new List<MaterialItemController>();
        public readonly List<GameObject> radarMarkers = new List<GameObject>();
        public readonly List<CinemachineVirtualCameraBase> virtualCameras = new List<CinemachineVirtualCameraBase>();
        public readonly GameObject pausePanel, winPanel, gameOverPanel, flashlight, ghost;
        public readonly TextMeshProUGUI timerText;
        public readonly TMP_Dropdown timelimitDropdown, spawnEnemyDropdown;
        public readonly PauseUIController pauseUI;
        public readonly RadarCameraController radarCamera;

        /// <summary>
        /// Holds every object made by Root, in the order it was made; the constructor's last step
        /// activates them in this order, which sets the order their Awake and OnEnable run.
        /// </summary>
        private readonly List<GameObject> m_lstWakeOrder = new List<GameObject>();

        /// <param name="bWithManager">False builds the scene without its Global_GameManager.</param>
        public PrototypeScene(bool bWithManager = true)
        {
            // This must run before any object exists: it resets Time and Input and runs the game
            // assembly's BeforeSceneLoad methods, so a scene built after Unload starts again from
            // time 0.
            EngineHost.Start(typeof(Global_GameManager).Assembly);

            if (bWithManager)
                Add<Global_GameManager>(Root("Global_GameManager", Vector3.zero), ("m_fTimeOut", 300f));

            var hCamera = Root("Main Camera", new Vector3(0f, 10f, -10f));
            // Camera.main only finds a camera tagged MainCamera; the view looks along (0, -1, 1),
            // down at 45 degrees toward +z.
            hCamera.tag = "MainCamera";
            hCamera.transform.rotation = Quaternion.LookRotation(new Vector3(0f, -1f, 1f));
            Add<Camera>(hCamera);

            var hGameplayUI = Root("GameplayUI", Vector3.zero);
            timerText = Add<TextMeshProUGUI>(Child(hGameplayUI, "TimerText", Vector3.zero, true));
            Add<GameplayUIController>(hGameplayUI, ("m_hMainUI", hGameplayUI), ("m_hTimerText", timerText));

            var hPauseUI = Root("PauseUI", Vector3.zero);
            var hPausePanel = pausePanel = Child(hPauseUI, "PausePanel", Vector3.zero, false);
            // The pause controller's two UnityEvents show and hide the panel, which starts hidden;
            // Status reports pause by that panel's activeSelf.
            pauseUI = Add<PauseUIController>(hPauseUI, ("m_hOnPauseGame", Call(() => hPausePanel.SetActive(true))),
                ("m_hOnResumeGame", Call(() => hPausePanel.SetActive(false))));
            // Panel returns the hidden child rather than the root that holds the controller, so
            // Status reads win and gameover from the panels themselves.
            winPanel = Panel<WinUIController>("WinUI");
            gameOverPanel = Panel<GameOverUIController>("GameOverUI");

            var hOptionUI = Root("OptionUI", Vector3.zero);
            timelimitDropdown = Add<TMP_Dropdown>(Child(hOptionUI, "TimelimitDropdown", Vector3.zero, true));
            spawnEnemyDropdown = Add<TMP_Dropdown>(Child(hOptionUI, "SpawnEnemyDropdown", Vector3.zero, true));
            var hOption = Add<OptionUIController>(hOptionUI, ("m_hDropTimelimt", timelimitDropdown), ("m_hDropSpawnEnemy", spawnEnemyDropdown));
            // The listeners are added in code, and the dropdown only notifies them when its value
            // changes, so setting the value it already has (0 at first) calls nothing.
            timelimitDropdown.onValueChanged.AddListener(hOption.OnTimelimitOptionChange);
            spawnEnemyDropdown.onValueChanged.AddListener(hOption.OnSpawnEnemyOptionChange);

            foreach (var vPosition in new[] { new Vector3(3f, 0f, 6f), new Vector3(9f, 0f, 0f), new Vector3(-3f, 0f, 0f) })
            {
                var hMaterial = Root("Material" + (materials.Count + 1), vPosition);
                Add<Rigidbody>(hMaterial);
                Add<BoxCollider>(hMaterial, ("center", new Vector3(0f, 0.5f, 0f)));
                Add<NavMeshObstacle>(hMaterial, ("carving", true));
                radarMarkers.Add(Child(hMaterial, "RadarMarker", Vector3.up * 5f, true));
                materials.Add(Add<MaterialItemController>(hMaterial, ("m_hRadarCanvas", radarMarkers[^1])));
            }

            var lstWaypoint = new List<WaypointController>
            {
                Add<WaypointController>(Root("Waypoint1", new Vector3(-6f, 0f, 20f))),
                Add<WaypointController>(Root("Waypoint2", new Vector3(6f, 0f, 20f))),
            };

            // Player2 stands 3 units to the right of Player1; Player has already added the
            // controller, so the flashlight and ghost fields are filled afterwards with Set on
            // that component.
            player1 = Player(UnitControl.Player1, Vector3.zero);
            player2 = Player(UnitControl.Player2, new Vector3(3f, 0f, 0f));
            // The flashlight and the ghost start inactive; Status reports them by activeSelf.
            flashlight = Child(player2.gameObject, "Flashlight", new Vector3(0f, 1.5f, 0.5f), false);
            ghost = Child(player2.gameObject, "Ghost", Vector3.zero, false);
            Set(player2, ("m_hFlashlight", Add<Light>(flashlight)), ("m_hGhost", ghost.transform));

            var hEnemy = Root("Enemy", new Vector3(0f, 0f, 20f));
            // At the fixed 0.02 s frame and timeScale 1, the agent walks 2 × 0.02 = 0.04 units a
            // frame.
            Add<NavMeshAgent>(hEnemy, ("speed", 2f));
            enemy = Add<EnemyController>(hEnemy, ("m_lstWaypoint", lstWaypoint), ("m_hAnimator", Add<Animator>(hEnemy)));
            // A null handler gives a null event (see Call), so the relay skips that message. With
            // the enemy unturned, the sight spans x -4..4 and z +0..+10 around it, and the crouch
            // sight spans x -2..2 and z +0..+5, both at y 0..2.
            Trigger(hEnemy, "FrontTrigger", new Vector3(0f, 1f, 1f), new Vector3(1.5f, 2f, 1f), enemy.OnFrontTriggerEnter, null, enemy.OnFrontTriggerExit);
            Trigger(hEnemy, "Sight", new Vector3(0f, 1f, 5f), new Vector3(8f, 2f, 10f), null, enemy.OnSightStay, enemy.OnSightExit);
            Trigger(hEnemy, "SightCrouch", new Vector3(0f, 1f, 2.5f), new Vector3(4f, 2f, 5f), null, enemy.OnSightCrouchStay, enemy.OnSightCrouchExit);

            var hZone = Root("GameOverZone", new Vector3(-10f, 0f, 0f));
            // The trigger covers x -11..-9, y 0..2 and z -10..10.
            Add<BoxCollider>(hZone, ("isTrigger", true), ("center", Vector3.up), ("size", new Vector3(2f, 2f, 20f)));
            Add<GameOverZoneController>(hZone);

            var hBoat = Root("Boat", new Vector3(3f, 0f, -4f));
            // This solid box covers x 2..4, y 0..2 and z -5..-3, and a contact with it is only
            // reported when the other collider is a trigger, such as a player's front trigger.
            Add<BoxCollider>(hBoat, ("center", Vector3.up), ("size", new Vector3(2f, 2f, 2f)));
            Add<BoatController>(hBoat);

            radarCamera = Add<RadarCameraController>(Root("RadarCamera", new Vector3(0f, 50f, 0f)), ("m_hFollowTarget", player2.transform));

            // Waking comes last, so every field and listener is set before any Awake or OnEnable
            // runs.
            m_lstWakeOrder.ForEach(h => h.SetActive(true));
        }

        #region Scene building
        // A root object, inactive until the scene wakes it in the order the roots were made.
        private GameObject Root(string strName, Vector3 vPosition)
        {
            var hObject = new GameObject(strName);
            hObject.SetActive(false);
            hObject.transform.position = vPosition;
            m_lstWakeOrder.Add(hObject);
            return hObject;
        }

        private static GameObject Child(GameObject hParent, string strName, Vector3 vOffset, bool bActive)
        {
            // New objects start active, so the child is turned off before parenting and only then
            // set to bActive; under an inactive parent it still does not wake.
            var hObject = new GameObject(strName);
            hObject.SetActive(false);
            hObject.transform.SetParent(hParent.transform);
            // The offset is added along world axes, which match the parent's own axes only while
            // the parent is unturned, as each parent is during building.
            hObject.transform.position = hParent.transform.position + vOffset;
            hObject.SetActive(bActive);
            return hObject;
        }

        private static T Add<T>(GameObject hObject, params (string, object)[] arrField) where T : Component, new()
        {
            // The fields are set after AddComponent; on an inactive object that happens before
            // Awake, but on an active one Awake would already have run with the fields unset.
            return Set(hObject.AddComponent<T>(), arrField);
        }

        // Sets serialized fields, private ones included, as the inspector does.
        private static T Set<T>(T hComponent, params (string, object)[] arrField)
        {
            foreach (var (strName, hValue) in arrField)
                typeof(T).GetField(strName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(hComponent, hValue);
            return hComponent;
        }

        private static UnityEvent Call(UnityAction hAction)
        {
            var hEvent = new UnityEvent();
            hEvent.AddListener(hAction);
            return hEvent;
        }

        private static UnityEvent<GameObject> Call(UnityAction<GameObject> hAction)
        {
            // A null action gives a null event rather than an empty one, and the relay's ?.Invoke
            // skips it.
            if (hAction == null) return null;
            var hEvent = new UnityEvent<GameObject>();
            hEvent.AddListener(hAction);
            return hEvent;
        }

        private GameObject Panel<T>(string strName) where T : MonoBehaviour, new()
        {
            var hUI = Root(strName, Vector3.zero);
            var hPanel = Child(hUI, strName + "Panel", Vector3.zero, false);
            Add<T>(hUI, ("m_hMainUI", hPanel));
            return hPanel;
        }

        // A box trigger in front of its parent whose relay hands its messages to the handlers.
        private static void Trigger(GameObject hParent, string strName, Vector3 vOffset, Vector3 vSize,
            UnityAction<GameObject> hEnter, UnityAction<GameObject> hStay, UnityAction<GameObject> hExit)
        {
            var hTrigger = Child(hParent, strName, vOffset, true);
            Add<BoxCollider>(hTrigger, ("isTrigger", true), ("size", vSize));
            Add<TriggerRelayController>(hTrigger, ("m_hOnTriggerEnter", Call(hEnter)), ("m_hOnTriggerStay", Call(hStay)), ("m_hOnTriggerExit", Call(hExit)));
        }

        private PlayerController Player(UnitControl eUnit, Vector3 vPosition)
        {
            var hPlayer = Root(eUnit.ToString(), vPosition);
            Add<CharacterController>(hPlayer);
            var hCameraStart = Child(hPlayer, "VirtualCameraStart", new Vector3(0f, 3f, -5f), true);
            // Both camera children sit 3 up and 5 behind the player; only Player1's virtual camera
            // starts active.
            var hVirtualCamera = Child(hPlayer, "VirtualCamera", new Vector3(0f, 3f, -5f), eUnit == UnitControl.Player1);
            Add<CinemachineCollider>(hVirtualCamera);
            virtualCameras.Add(Add<CinemachineVirtualCameraBase>(hVirtualCamera));
            var hBody = Add<SkinnedMeshRenderer>(Child(hPlayer, "Body", Vector3.zero, true), ("material", new Material(eUnit + "Body")));
            var hController = Add<PlayerController>(hPlayer, ("m_eUnit", eUnit),
                ("m_hHoldItemPos", Child(hPlayer, "HoldPoint", new Vector3(0f, 1f, 1f), true).transform),
                ("m_hMainCMStartPos", hCameraStart.transform), ("m_hMainCM", virtualCameras[^1]),
                ("m_eMeditateCullingLayer", (LayerMask)(1 << LayerMask.NameToLayer("Meditate"))),
                ("m_hMeditateMaterial", new Material("Meditate")), ("m_arrBody", new[] { hBody }), ("m_hAnimator", Add<Animator>(hPlayer)));
            // The front trigger is 1 up and 1.5 ahead, 1.5 wide and deep and 2 high, and has no
            // stay handler.
            Trigger(hPlayer, "FrontTrigger", new Vector3(0f, 1f, 1.5f), new Vector3(1.5f, 2f, 1.5f), hController.OnFrontTriggerEnter, null, hController.OnFrontTriggerExit);
            return hController;
        }
        #endregion

        #region Playing
        /// <summary>
        /// The keys held this frame are compared with the previous frame's, so a key held on two
        /// frames in a row counts as pressed down only on the first.
        /// </summary>
        public void Frame(params KeyCode[] arrKey) => EngineHost.Frame(arrKey);

        /// <summary>
        /// One typed line: a click on the UI (resume, timelimit N, spawnenemy N), or the keys held
        /// in a frame, that frame N times over when the line ends in *N.
        /// </summary>
        public void Play(string strLine)
        {
            string[] arrWord = strLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (arrWord.FirstOrDefault()?.ToLowerInvariant())
            {
                case "resume":
                    pauseUI.Resume();
                    Frame();
                    return;
                case "timelimit":
                    // A missing number throws IndexOutOfRangeException and a bad one throws
                    // FormatException; the console start reports both for the line.
                    timelimitDropdown.value = int.Parse(arrWord[1]);
                    Frame();
                    return;
                case "spawnenemy":
                    spawnEnemyDropdown.value = int.Parse(arrWord[1]);
                    Frame();
                    return;
            }

            // Whatever follows the last '*' is the count: "w leftshift *10" plays 10 frames
            // holding W and LeftShift, "*3" plays three frames with no key, an empty line plays
            // one, and a count of 0 or less plays none.
            int nStar = strLine.LastIndexOf('*');
            int nCount = nStar < 0 ? 1 : int.Parse(strLine.Substring(nStar + 1));
            KeyCode[] arrKey = (nStar < 0 ? arrWord : strLine.Substring(0, nStar).Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Select(s => Enum.Parse<KeyCode>(s, true)).ToArray();
            for (int i = 0; i < nCount; i++) Frame(arrKey);
        }

        public string Status()
        {
            // A Unity object converts to false once it is destroyed, so left counts the materials
            // not yet destroyed and delivered counts the rest.
            int nLeft = materials.Count(h => h);
            var lstPanel = new[] { ("pause", pausePanel), ("win", winPanel), ("gameover", gameOverPanel) }.Where(h => h.Item2.activeSelf).Select(h => h.Item1);
            return string.Create(CultureInfo.InvariantCulture, $"t={Time.time:F2} timer=\"{timerText.text}\" control={Global_GameManager.currentUnitControl} " +
                $"P1={Unit(player1)} P2={Unit(player2)} light={(flashlight.activeSelf ? "on" : "off")} ghost={(ghost.activeSelf ? ghost.transform.position.ToString() : "off")} " +
                $"enemy={(enemy ? enemy.transform.position.ToString() : "gone")} delivered={materials.Count - nLeft} left={nLeft} " +
                $"panels=[{string.Join(",", lstPanel)}] cursor={Cursor.lockState} timelimit={timelimitDropdown.value} spawnenemy={spawnEnemyDropdown.value}");
        }

        private static string Unit(PlayerController hPlayer)
        {
            var hAnimator = hPlayer.GetComponent<Animator>();
            return hPlayer.transform.position + "[" + string.Join(",", new[] { "Run", "Crouch", "Carry", "Meditate" }.Where(hAnimator.GetBool)) + "]";
        }

        public void Unload() => EngineHost.Unload();
        #endregion
    }
}
