// Stand-in for TextMesh Pro (TMPro): not the real package; only what the game calls.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] private float m_fontSize = 36f;
        public virtual string text { get { return m_text; } set { m_text = value; } }
        public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
