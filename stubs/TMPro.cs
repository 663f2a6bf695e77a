// Stand-in for Unity's TextMeshPro package (TMPro): not TextMeshPro, only the members that the game,
// its start and its tests call, as plain state. Nothing is drawn.
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text { get; private set; } = "";
        public void SetText(string strText) => text = strText;
    }

    public class TMP_Dropdown : MonoBehaviour
    {
        private int m_nValue;
        public UnityEvent<int> onValueChanged { get; } = new UnityEvent<int>();

        // Choosing another option notifies the listeners, as the dropdown does.
        public int value
        {
            get => m_nValue;
            set
            {
                if (m_nValue == value) return;
                m_nValue = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
