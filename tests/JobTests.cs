/*
 * Drives the prototype game through xUnit facts: each test gets a fresh PrototypeScene, feeds it
 * typed input lines through Play, and asserts on the static Global_GameManager state, Unity's
 * Time, Cursor and Camera, and the scene's objects. The constructor points PlayerPrefs at a new
 * temp file before the scene is built, and Dispose unloads the scene and deletes that file.
 * Restart swaps in a new scene within one test, so a test can check what carries over between
 * starts, such as saved options. Positions are compared through At, within a distance tolerance
 * rather than exactly.
 */
using System;
using System.IO;
using Cinemachine;
using GGJ2022.Prototype;
using GGJ2022.Prototype.Example;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

// The manager, Time, Input, Cursor and PlayerPrefs are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GGJ2022.Prototype.Tests
{
    /// <summary>
    /// One test a job of JOBS.md, then the rules the jobs rest on; each on a fresh start of the
    /// start program's scene, played by typed lines as a player does.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// The Guid keeps each test's prefs file unique; xUnit builds a new instance per fact, so
        /// every test starts with no saved options.
        /// </summary>
        private readonly string m_strPrefs = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prefs");
        private PrototypeScene m_hScene;

        public JobTests()
        {
            // Set before the scene is constructed so that anything the scene reads from
            // PlayerPrefs comes from this test's own file.
            PlayerPrefs.path = m_strPrefs;
            m_hScene = new PrototypeScene();
        }

        public void Dispose()
        {
            // File.Delete does not throw when the file was never written, so tests that save
            // nothing still dispose cleanly.
            m_hScene.Unload();
            File.Delete(m_strPrefs);
        }

        /// <summary>
        /// The old scene is unloaded before the new one is built, so two scenes never run at once
        /// against the shared static state; passing false builds a scene with no
        /// Global_GameManager.
        /// </summary>
        private void Restart(bool bWithManager = true)
        {
            m_hScene.Unload();
            m_hScene = new PrototypeScene(bWithManager);
        }

        private void Play(params string[] arrLine)
        {
            // Each string is one line of input handed to the scene in order; the timer test shows
            // a step lasts 0.02 s, since 3000 steps take the clock from 5 : 00 to 4 : 00.
            foreach (var strLine in arrLine) m_hScene.Play(strLine);
        }

        /// <summary>
        /// Default tolerance is 0.01 units; the failure message shows both vectors.
        /// </summary>
        private static void At(Vector3 vExpected, Vector3 vActual, float fTolerance = 0.01f) =>
            Assert.True(Vector3.Distance(vExpected, vActual) <= fTolerance, $"expected {vExpected}, was {vActual}");

        private Animator Animator(Component hComponent) => hComponent.GetComponent<Animator>();
        /// <summary>
        /// Reads where the enemy is steering, not where it stands, so chase and patrol can be told
        /// apart.
        /// </summary>
        private Vector3 EnemyTarget => m_hScene.enemy.GetComponent<NavMeshAgent>().destination;
        private Vector3 P1 => m_hScene.player1.transform.position;
        private Vector3 P2 => m_hScene.player2.transform.position;

        [Fact]
        public void Job01_StartRound_Player1InControl_TimerZero_CursorLocked()
        {
            // Checked right after construction, before any input is played.
            Assert.True(Global_GameManager.isGameStart);
            Assert.False(Global_GameManager.isGameEnd);
            Assert.Equal(UnitControl.Player1, Global_GameManager.currentUnitControl);
            Assert.Equal(0f, Global_GameManager.timeCount);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.False(Cursor.visible);
        }

        [Fact]
        public void Job02_Move_WalkRunCrouch_AlongCamera_FacingMotion_Falling()
        {
            Play("W*10");
            At(new Vector3(0f, 0f, 1f), P1);
            At(new Vector3(3f, 0f, 0f), P2);
            // Walking speed 5 at 0.02 s per step gives 10 × 0.1 = 1 unit, the z of P1 above; only
            // the controlled player moves.
            Assert.Equal(5f, Animator(m_hScene.player1).GetFloat("MoveSpeed"), 3);

            // Two keys on one line are held together; running covers 2 more units in the same 10
            // steps, 3 units per 10 steps in total.
            Play("W LeftShift*10");
            At(new Vector3(0f, 0f, 3f), P1);
            Assert.True(Animator(m_hScene.player1).GetBool("Run"));

            // C toggles crouch; crouched, 10 steps of D move 0.6 units and turn the body to face
            // +x.
            Play("C", "D*10");
            At(new Vector3(0.6f, 0f, 3f), P1);
            Assert.True(Animator(m_hScene.player1).GetBool("Crouch"));
            At(Vector3.right, m_hScene.player1.transform.forward);

            // Pressing LeftShift while crouched clears the crouch.
            Play("D LeftShift");
            Assert.False(Animator(m_hScene.player1).GetBool("Crouch"));

            // Lifted to height 1 with nothing beneath, two steps later the expected height is 1 −
            // 9.81 × 0.02 ≈ 0.804.
            m_hScene.player1.transform.position = new Vector3(0.8f, 1f, 3f);
            Play("*2");
            At(new Vector3(0.8f, 1f - 9.81f * 0.02f, 3f), P1);
        }

        [Fact]
        public void Job03_SwitchCharacter_TogglesControlAndVirtualCameras()
        {
            // Tab gives control to player 2: virtual camera 1 is enabled, camera 0 disabled, and
            // the main camera sits at camera 1's position.
            Play("Tab");
            Assert.Equal(UnitControl.Player2, Global_GameManager.currentUnitControl);
            Assert.True(m_hScene.virtualCameras[1].gameObject.activeSelf);
            Assert.False(m_hScene.virtualCameras[0].gameObject.activeSelf);
            At(new Vector3(3f, 3f, -5f), Camera.main.transform.position);
            At(new Vector3(3f, 3f, -5f), m_hScene.virtualCameras[1].transform.position);

            // Input now moves only player 2; player 1 stays at the origin.
            Play("W*10");
            At(Vector3.zero, P1);
            At(new Vector3(3f, 0f, 1f), P2);

            Play("Tab");
            Assert.Equal(UnitControl.Player1, Global_GameManager.currentUnitControl);
            Assert.True(m_hScene.virtualCameras[0].gameObject.activeSelf);
            Assert.False(m_hScene.virtualCameras[1].gameObject.activeSelf);
        }

        [Fact]
        public void Job04_PauseAndResume_ByEscapeAndButton()
        {
            // Escape pauses by setting timeScale to 0, showing the panel and freeing the cursor.
            Play("Escape");
            Assert.Equal(0f, Time.timeScale);
            Assert.True(m_hScene.pausePanel.activeSelf);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            float fTimeCount = Global_GameManager.timeCount;

            // With timeScale 0, ten steps of W move nothing and the timer does not advance.
            Play("W*10");
            At(Vector3.zero, P1);
            Assert.Equal(fTimeCount, Global_GameManager.timeCount);

            // The resume line undoes each part of the pause, and movement works again.
            Play("resume");
            Assert.Equal(1f, Time.timeScale);
            Assert.False(m_hScene.pausePanel.activeSelf);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Play("W*10");
            At(new Vector3(0f, 0f, 1f), P1);

            // Two Escape presses with an empty step between them turn the pause off again.
            Play("Escape", "", "Escape");
            Assert.False(Global_GameManager.isPauseGame);
            Assert.False(m_hScene.pausePanel.activeSelf);
        }

        [Fact]
        public void Job05_TimeLimit_ShowsTimeLeft_EndsAt300Seconds()
        {
            // The text shows time left as minutes and seconds; after one step it still reads 5 :
            // 00.
            Play("");
            Assert.Equal("5 : 00", m_hScene.timerText.text);
            Play("*3000");
            Assert.Equal("4 : 00", m_hScene.timerText.text);

            // 1 + 3000 + 11985 steps are 14986 × 0.02 ≈ 299.7 s, short of the limit; 20 more reach
            // about 300.1 s and show the game-over panel.
            Play("*11985");
            Assert.False(Global_GameManager.isGameEnd);
            Play("*20");
            Assert.True(m_hScene.gameOverPanel.activeSelf);
        }

        [Fact]
        public void TimeOut_FiresOnce_AndNotWhilePaused()
        {
            // Counts every raise of the static onGameOver event.
            int nGameOver = 0;
            Global_GameManager.onGameOver += () => nGameOver++;

            // 14990 steps are 299.8 s; the 500 steps while paused add no time, so the limit is not
            // reached.
            Play("*14990", "Escape", "*500");
            Assert.Equal(0, nGameOver);
            // After resuming, 20 steps pass 300 s and the event fires once; 500 more steps do not
            // raise it again.
            Play("resume", "*20");
            Assert.Equal(1, nGameOver);
            Play("*500");
            Assert.Equal(1, nGameOver);
        }

        [Fact]
        public void Job06_Job08_ThirdDeliveryWins_NotTheSecond_ThenInputStops()
        {
            // The route walks player 2 to a material, back to the boat, and out for a second one;
            // destroyed Unity objects compare equal to null, so two null entries mean two
            // deliveries.
            Play("Tab", "W*33", "E", "S*68", "E");
            Play("D*33", "E", "A*50", "S", "E");
            Assert.Equal(2, m_hScene.materials.FindAll(h => h == null).Count);
            Assert.False(Global_GameManager.isGameEnd);
            Assert.False(m_hScene.winPanel.activeSelf);

            // The third delivery empties the list and shows the win panel, not the game-over
            // panel, and frees the cursor.
            Play("A*36", "E", "D*55", "S", "E");
            Assert.True(m_hScene.materials.TrueForAll(h => h == null));
            Assert.True(m_hScene.winPanel.activeSelf);
            Assert.False(m_hScene.gameOverPanel.activeSelf);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);

            // Once the round is won, neither Tab nor Escape has an effect.
            Play("Tab", "Escape");
            Assert.Equal(UnitControl.Player2, Global_GameManager.currentUnitControl);
            Assert.False(m_hScene.pausePanel.activeSelf);
        }

        [Fact]
        public void Job07_PickUp_OnlyPlayer2_OnlyWithAMaterialInFront_SpaceRefusedWhileCarrying()
        {
            // Player 1 pressing E near material 2 leaves it pickable and does not carry.
            Play("A*5", "E");
            Assert.True(m_hScene.materials[2].canPick);
            Assert.False(Animator(m_hScene.player1).GetBool("Carry"));

            // Player 2 pressing E with no material in front does nothing.
            Play("Tab", "E");
            Assert.False(Animator(m_hScene.player2).GetBool("Carry"));

            // Picking up makes the material kinematic, turns off its collider and NavMesh carving,
            // hides its radar marker, and holds it 1 up and 1 ahead of player 2.
            Play("W*33", "E");
            var hMaterial = m_hScene.materials[0];
            Assert.False(hMaterial.canPick);
            Assert.True(hMaterial.GetComponent<Rigidbody>().isKinematic);
            Assert.False(hMaterial.GetComponent<BoxCollider>().enabled);
            Assert.False(hMaterial.GetComponent<NavMeshObstacle>().carving);
            Assert.False(m_hScene.radarMarkers[0].activeSelf);
            Assert.True(Animator(m_hScene.player2).GetBool("Carry"));
            At(P2 + new Vector3(0f, 1f, 1f), hMaterial.transform.position);

            // The held material keeps the same offset while player 2 walks.
            Play("W*10");
            At(P2 + new Vector3(0f, 1f, 1f), hMaterial.transform.position);

            // Space is refused while carrying, so meditation does not start and switching stays
            // allowed.
            Play("Space");
            Assert.False(Animator(m_hScene.player2).GetBool("Meditate"));
            Assert.True(Global_GameManager.canChangeCharacter);
        }

        [Fact]
        public void Job08_Deliver_OnlyAtTheBoat()
        {
            // E away from the boat does not drop the load; a UnityEngine.Object used as a bool is
            // true only while it still exists.
            Play("Tab", "W*33", "E", "", "E");
            Assert.True(Animator(m_hScene.player2).GetBool("Carry"));
            Assert.True(m_hScene.materials[0]);

            // Walking back to the boat and pressing E delivers: the material is destroyed and
            // Carry clears, but one delivery does not end the round.
            Play("S*68", "E");
            Assert.True(m_hScene.materials[0] == null);
            Assert.False(Animator(m_hScene.player2).GetBool("Carry"));
            Assert.False(Global_GameManager.isGameEnd);
        }

        [Fact]
        public void Job09_Meditate_BlocksSwitchAndMovement_RestoresEverything()
        {
            // Meditation moves player 2, its virtual camera and its body onto the Meditate layer,
            // which the main camera then renders alone over a solid colour.
            int nLayer = LayerMask.NameToLayer("Meditate");
            var hBody = m_hScene.player2.GetComponentInChildren<SkinnedMeshRenderer>();
            var hVirtualCamera = m_hScene.virtualCameras[1];
            var hCollider = hVirtualCamera.GetComponent<CinemachineCollider>();
            // Held so that Assert.Same can later prove the same material instance is restored.
            var hOriginal = hBody.material;

            Play("Tab", "Space");
            Assert.Equal(nLayer, m_hScene.player2.gameObject.layer);
            Assert.Equal(nLayer, hVirtualCamera.gameObject.layer);
            Assert.Equal(nLayer, hBody.gameObject.layer);
            Assert.Equal("Meditate", hBody.material.name);
            Assert.Equal(1 << nLayer, Camera.main.cullingMask);
            Assert.Equal(CameraClearFlags.SolidColor, Camera.main.clearFlags);
            // A collide-against mask of 0 stops the camera collider from reacting to any layer.
            Assert.Equal(0, (int)hCollider.m_CollideAgainst);
            Assert.False(Global_GameManager.canChangeCharacter);
            Assert.True(Animator(m_hScene.player2).GetBool("Meditate"));
            Assert.True(m_hScene.ghost.activeSelf);
            // The ghost appears at material 0, which is near player 2 here.
            At(m_hScene.materials[0].transform.position, m_hScene.ghost.transform.position);

            // While meditating, Tab and W are ignored and player 2 stays at its start.
            Play("", "Tab", "W*10");
            Assert.Equal(UnitControl.Player2, Global_GameManager.currentUnitControl);
            At(new Vector3(3f, 0f, 0f), P2);

            // Pressing Space again restores layer 0, a culling mask of −1 (every layer), the
            // skybox and a collide mask of 1, and hides the ghost.
            Play("Space");
            Assert.Equal(0, m_hScene.player2.gameObject.layer);
            Assert.Equal(0, hVirtualCamera.gameObject.layer);
            Assert.Equal(0, hBody.gameObject.layer);
            Assert.Same(hOriginal, hBody.material);
            Assert.Equal(-1, Camera.main.cullingMask);
            Assert.Equal(CameraClearFlags.Skybox, Camera.main.clearFlags);
            Assert.Equal(1, (int)hCollider.m_CollideAgainst);
            Assert.True(Global_GameManager.canChangeCharacter);
            Assert.False(Animator(m_hScene.player2).GetBool("Meditate"));
            Assert.False(m_hScene.ghost.activeSelf);

            // Switching works again after meditation ends.
            Play("", "Tab");
            Assert.Equal(UnitControl.Player1, Global_GameManager.currentUnitControl);
        }

        [Fact]
        public void Ghost_CappedAt10Units_TowardTheNearestMaterial()
        {
            // From here material 1 is nearest and more than 10 units away, so the ghost stops 10
            // units along the straight line toward it: its distance to the material is the full
            // distance minus 10.
            Play("Tab", "S*100", "D*5", "Space");
            Vector3 vNearest = m_hScene.materials[1].transform.position;
            Assert.Equal(10f, Vector3.Distance(P2, m_hScene.ghost.transform.position), 3);
            Assert.Equal(Vector3.Distance(P2, vNearest) - 10f, Vector3.Distance(m_hScene.ghost.transform.position, vNearest), 3);
        }

        [Fact]
        public void Job10_Flashlight_Player2Only_NotWhileMeditating()
        {
            // F does nothing for player 1; for player 2 it toggles the flashlight, but not while
            // meditating.
            Play("F");
            Assert.False(m_hScene.flashlight.activeSelf);
            Play("Tab", "F");
            Assert.True(m_hScene.flashlight.activeSelf);
            Play("", "F");
            Assert.False(m_hScene.flashlight.activeSelf);
            Play("Space", "F");
            Assert.False(m_hScene.flashlight.activeSelf);
        }

        [Fact]
        public void Job11_Patrol_WaypointsInOrder_Loops()
        {
            Transform hEnemy = m_hScene.enemy.transform;
            // After 100 steps, 2 s, the enemy walks at speed 2.
            Play("*100");
            Assert.Equal(2f, Animator(m_hScene.enemy).GetFloat("MoveSpeed"), 2);
            Play("*50");
            At(new Vector3(-6f, 0f, 20f), hEnemy.position, 0.05f);
            // 301 steps are about 6 s, time for 12 units at speed 2, the span between the two
            // waypoints at x = −6 and x = 6; one more stretch brings it back.
            Play("*301");
            At(new Vector3(6f, 0f, 20f), hEnemy.position, 0.05f);
            Play("*301");
            At(new Vector3(-6f, 0f, 20f), hEnemy.position, 0.05f);
        }

        [Fact]
        public void EnemyWithoutWaypoints_StaysEvenWithAPlayerInSight()
        {
            // A bare enemy with no waypoints is told a player is in sight; it stays where it was
            // put.
            var hObject = new GameObject("Enemy2");
            hObject.transform.position = new Vector3(0f, 0f, -20f);
            hObject.AddComponent<NavMeshAgent>();
            hObject.AddComponent<EnemyController>().OnSightStay(m_hScene.player1.gameObject);
            Play("*50");
            At(new Vector3(0f, 0f, -20f), hObject.transform.position);
        }

        [Fact]
        public void Job12_Sight_ChasesWhileInSight_ReturnsToPatrol()
        {
            // 170 steps of walking take player 1 to z = 17, where the enemy sees it and targets
            // its position.
            Play("W*170", "*10");
            At(P1, EnemyTarget);

            // Running back 60 steps, 18 units, leaves the sight; the target returns to a patrol
            // waypoint at z = 20 and x = ±6 without ending the round.
            Play("S LeftShift*60", "*50");
            Assert.Equal(20f, EnemyTarget.z);
            Assert.Equal(6f, Math.Abs(EnemyTarget.x));
            Assert.False(Global_GameManager.isGameEnd);
        }

        [Fact]
        public void Sight_ZonesMatchStance_ChaseEndsOnlyWhenTheSamePlayerLeaves()
        {
            var hEnemy = m_hScene.enemy;
            GameObject hPlayer1 = m_hScene.player1.gameObject, hPlayer2 = m_hScene.player2.gameObject;

            // A standing player in the crouch zone, or a crouched player in the standing zone, is
            // not chased; a crouched player in the crouch zone is.
            hEnemy.OnSightCrouchStay(hPlayer1);
            Play("C");
            Assert.Equal(20f, EnemyTarget.z);
            hEnemy.OnSightStay(hPlayer1);
            Play("");
            Assert.Equal(20f, EnemyTarget.z);
            hEnemy.OnSightCrouchStay(hPlayer1);
            Play("");
            At(P1, EnemyTarget);

            // After standing again, leaving the crouch zone and player 2 leaving the standing zone
            // keep the chase; only player 1 leaving the standing zone ends it.
            Play("C");
            hEnemy.OnSightCrouchExit(hPlayer1);
            hEnemy.OnSightExit(hPlayer2);
            Play("");
            At(P1, EnemyTarget);
            hEnemy.OnSightExit(hPlayer1);
            Play("");
            Assert.Equal(20f, EnemyTarget.z);
        }

        [Fact]
        public void Job13_Caught_ByTheEnemysFront()
        {
            // Walking on into the enemy's front ends the round with the game-over panel.
            Play("W*170", "*100");
            Assert.True(Global_GameManager.isGameEnd);
            Assert.True(m_hScene.gameOverPanel.activeSelf);
        }

        [Fact]
        public void Job14_GameOverZone()
        {
            // 80 steps of A reach x = −8 with the round still running; 10 more, to x = −9, enter
            // the zone, end the round and free the cursor.
            Play("A*80");
            Assert.False(Global_GameManager.isGameEnd);
            Play("A*10");
            Assert.True(m_hScene.gameOverPanel.activeSelf);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(Cursor.visible);
        }

        [Fact]
        public void Job15_Options_SavedAndLoadedAtTheNextStart()
        {
            // Value 1 turns each option off and is saved under its own PlayerPrefs key.
            Play("timelimit 1", "spawnenemy 1");
            Assert.False(Global_GameManager.hasTimelimit);
            Assert.False(Global_GameManager.hasSpawnEnemy);
            Assert.Equal(1, PlayerPrefs.GetInt("TimelimitOption"));
            Assert.Equal(1, PlayerPrefs.GetInt("SpawnEnemyOption"));

            // The restarted scene reads the same prefs file, so both dropdowns load as 1: no enemy
            // spawns, the timer text stays empty and 302 s pass without the round ending.
            Restart();
            Assert.Equal(1, m_hScene.timelimitDropdown.value);
            Assert.Equal(1, m_hScene.spawnEnemyDropdown.value);
            Play("*15100");
            Assert.True(m_hScene.enemy == null);
            Assert.Equal("", m_hScene.timerText.text);
            Assert.False(Global_GameManager.isGameEnd);

            // Value 0 turns the time limit back on and overwrites the saved value.
            Play("timelimit 0");
            Assert.True(Global_GameManager.hasTimelimit);
            Assert.Equal(0, PlayerPrefs.GetInt("TimelimitOption"));
        }

        [Fact]
        public void Job16_Radar_FollowsOnXZ_AtItsOwnHeight()
        {
            // The radar camera follows player 2 to x = 4 while keeping its height of 50.
            Play("Tab", "D*10");
            At(new Vector3(4f, 50f, 0f), m_hScene.radarCamera.transform.position);
        }

        [Fact]
        public void NoManager_DefaultsWarningAndDroppedSubscriptions()
        {
            // Console output is captured to read the warning, and restored in finally even if
            // Restart or Play throws.
            var hConsole = Console.Out;
            var hOut = new StringWriter();
            Console.SetOut(hOut);
            try
            {
                Restart(bWithManager: false);
                Play("W*10", "Escape");
            }
            finally
            {
                Console.SetOut(hConsole);
            }
            Assert.Contains("Don't have Global_GameManager in scene.", hOut.ToString());
            // Without a manager in the scene, the static state keeps defaults and no enemy is
            // spawned.
            Assert.Equal(UnitControl.Player1, Global_GameManager.currentUnitControl);
            Assert.False(Global_GameManager.isGameStart);
            Assert.False(Global_GameManager.canChangeCharacter);
            Assert.False(Global_GameManager.hasTimelimit);
            Assert.Equal(0f, Global_GameManager.timeOut);
            Assert.True(m_hScene.enemy == null);

            // A manager added afterwards ends the round, but the game-over panel stays hidden
            // because the scene subscribed nothing while no manager was present.
            new GameObject("Global_GameManager").AddComponent<Global_GameManager>();
            Global_GameManager.GameOver();
            Assert.True(Global_GameManager.isGameEnd);
            Assert.False(m_hScene.gameOverPanel.activeSelf);
        }
    }
}
