// Stand-in for Unity's UI, TextMeshPro and scene loading.
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		internal static readonly List<AsyncOperation> loading = new();
		/// <summary>
		/// The scene name is ignored in this stub, unlike Unity, which loads the scene of that
		/// name.
		/// </summary>
		public static AsyncOperation LoadSceneAsync(string sceneName) { loading.Add(new()); return loading[^1]; }
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Component { public Color color; public bool raycastTarget; public RectTransform rectTransform => (RectTransform)transform; }
	public class Image : Graphic { public Sprite sprite; }
	public class Selectable : Component { public bool interactable = true; }
	public class Button : Selectable { public Event onClick { get; } = new(); }
	public class Event { internal Action calls = () => { }; public void AddListener(Action a) => calls += a; }
	public class ScrollRect : Component { public RectTransform content; }
}

namespace TMPro
{
	public enum TextAlignmentOptions { TopLeft, Left, Center, Right }
	public class TMP_Text : Graphic { public string text = ""; public float fontSize; public TextAlignmentOptions alignment; }
	public class TextMeshProUGUI : TMP_Text;
	public class TextMeshPro : TMP_Text;
	public class TMP_InputField : Selectable { public string text = ""; }
}
