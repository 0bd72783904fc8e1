// Stand-in for TextMeshPro (TMPro), not the engine: a label that holds its text and font size.
using UnityEngine;

namespace TMPro
{
    [RequireComponent(typeof(RectTransform))]
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text { get; set; }

        public float fontSize { get; set; } = 36;
    }
}
