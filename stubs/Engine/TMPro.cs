// Stand-in for TextMesh Pro's TMP_Text: a component with a text and a colour.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;
    }
}
