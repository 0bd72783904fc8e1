// Stand-in for Unity's UI (UnityEngine.UI), not the engine: images, buttons and scroll views as
// plain components that hold what the scripts set.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Image : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;

        public bool raycastTarget { get; set; } = true;

        public Sprite sprite { get; set; }

        public void SetNativeSize()
        {
            if (sprite != null)
                GetComponent<RectTransform>().sizeDelta = sprite.rect.size;
        }
    }

    public class Button : MonoBehaviour { }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform viewport { get; set; }
    }
}
