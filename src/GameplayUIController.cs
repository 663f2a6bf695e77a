/*
 * Writes a minutes : seconds countdown into a text label every frame, reading the limit and
 * elapsed time from Global_GameManager. When no time limit is set, the label stays empty, as Awake
 * left it.
 */
using UnityEngine;
using TMPro;

namespace GGJ2022.Prototype
{
    public class GameplayUIController : MonoBehaviour
    {
        [SerializeField] private GameObject m_hMainUI = null;
        [SerializeField] private TextMeshProUGUI m_hTimerText = null;

        private void Awake()
        {
            m_hTimerText.SetText("");
        }

        private void Update()
        {
            UpdateTimer();
        }

        private void UpdateTimer()
        {
            if (!Global_GameManager.hasTimelimit) return;

            // The remaining time has one second added. Example: timeOut 300 and timeCount 240.5
            // give fDiff 60.5, so 1 minute and 0 seconds, shown as "1 : 00".
            float fDiff = Global_GameManager.timeOut - Global_GameManager.timeCount + 1;

            int nDiffMinutes = (int)(fDiff / 60.0f);
            int nDiffSeconds = (int)(fDiff % 60);

            var strDiffSeconds = nDiffSeconds.ToString();
            if (nDiffSeconds < 10)
                strDiffSeconds = "0" + strDiffSeconds;


            m_hTimerText.SetText(nDiffMinutes.ToString() + " : " + strDiffSeconds);
        }
    }
}
