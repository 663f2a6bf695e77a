/*
 * Links two option dropdowns to the Global_GameManager flags and saves them in PlayerPrefs. In
 * every mapping, dropdown index 0 means enabled and 1 means disabled.
 */
using UnityEngine;
using TMPro;

namespace GGJ2022.Prototype
{
    public class OptionUIController : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown m_hDropTimelimt = null;
        [SerializeField] private TMP_Dropdown m_hDropSpawnEnemy = null;

        private void Awake()
        {
            // A saved index is applied only if a key exists, so the global defaults stand on first
            // run. Awake runs before OnEnable, so the dropdowns below reflect the loaded values.
            if (PlayerPrefs.HasKey("TimelimitOption"))
                Global_GameManager.hasTimelimit = PlayerPrefs.GetInt("TimelimitOption") == 0;

            if (PlayerPrefs.HasKey("SpawnEnemyOption"))
                Global_GameManager.hasSpawnEnemy = PlayerPrefs.GetInt("SpawnEnemyOption") == 0;
        }

        private void OnEnable()
        {
            m_hDropTimelimt.value = Global_GameManager.hasTimelimit ? 0 : 1;
            m_hDropSpawnEnemy.value = Global_GameManager.hasSpawnEnemy ? 0 : 1;
        }

        /// <summary>
        /// Stores the raw dropdown index rather than the bool, matching the == 0 test used when
        /// loading.
        /// </summary>
        public void OnTimelimitOptionChange(int nOption)
        {
            Global_GameManager.hasTimelimit = nOption == 0;

            PlayerPrefs.SetInt("TimelimitOption", nOption);
        }

        public void OnSpawnEnemyOptionChange(int nOption)
        {
            Global_GameManager.hasSpawnEnemy = nOption == 0;

            PlayerPrefs.SetInt("SpawnEnemyOption", nOption);
        }

    }
}
