// Stand-in for Unity's UI, TextMeshPro, resources and scene loading.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => null; // the stand-in ships no assets
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal static readonly List<AsyncOperation> loading = new();
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AsyncOperation LoadSceneAsync(string sceneName) { loading.Add(new()); return loading[^1]; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Component { public Color color; public bool raycastTarget; public RectTransform rectTransform => (RectTransform)transform; }
    public class Image : Graphic { public Sprite sprite; public float pixelsPerUnitMultiplier; }
    public class Outline : Component { public Color effectColor; }
    public class Selectable : Component { public bool interactable = true; }
    public class Button : Selectable { public Event onClick { get; } = new(); }
    public class Event { internal Action calls = () => { }; public void AddListener(Action a) => calls += a; }
    public class ScrollRect : Component { public RectTransform content; }
}

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Left, Center, Right }
    public class TMP_FontAsset : UnityEngine.Object;
    public class TMP_Text : Graphic { public string text = ""; public float fontSize; public TextAlignmentOptions alignment; public TMP_FontAsset font; }
    public class TextMeshProUGUI : TMP_Text;
    public class TextMeshPro : TMP_Text;
    public class TMP_InputField : Selectable { public string text = ""; }
}
