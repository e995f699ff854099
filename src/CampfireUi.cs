/*
 * Builds the mod's interface in code from a few helpers. Node makes a named child object, Place
 * and At anchor and size it, and Img, Box, Text, Field and Secondary hang images, labels, input
 * fields and buttons on such nodes. Window stacks a title, a body area and a bottom button row
 * inside one centred box. Ask fills a fixed 460 by 250 window with a paragraph and an optional
 * input field. Seg and Acts lay out rows of buttons from lists. Colours come from a small named
 * palette read through C, which throws on an unknown name.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Elrivia.Campfire.CampfireUi;

namespace Elrivia.Campfire;

// Plain Unity UI objects, placed from the parent's top-left corner, y downwards.
internal static class CampfireUi
{
	static readonly Dictionary<string, Color> Palette = new()
	{
		["raised"] = new(0.15f, 0.13f, 0.11f), ["line2"] = new(0.55f, 0.42f, 0.25f),
		["mute"] = new(0.64f, 0.6f, 0.54f), ["dim"] = new(0.46f, 0.43f, 0.39f),
	};
	internal static readonly Color LineSoft = new(1, 1, 1, 0.08f), NoColor = new(0, 0, 0, 0), White = new(1, 1, 1);

	internal static Color C(string name) => Palette[name];

	/// <summary>
	/// Title, body and button row all start 24 in from the left, so BodyW is w less 48. The body
	/// starts 64 down and the row starts 52 above the bottom edge, so BodyH is h less 124. For
	/// Ask's 460 by 250 window the body is 412 by 126 and the row starts at y 198.
	/// </summary>
	internal sealed class Window
	{
		readonly Action _close;
		readonly TextMeshProUGUI _title;
		readonly RectTransform _row;
		internal readonly GameObject Root;
		internal readonly RectTransform Body;
		internal readonly float BodyW, BodyH;

		internal Window(Transform parent, string name, float w, float h, Action onClose)
		{
			// Anchor and pivot both sit at the parent's centre with zero offset, so the box stays
			// centred whatever the parent's size.
			var box = At(Box(parent, name, C("raised"), C("line2"), 12).rectTransform, 0.5f, 0.5f, 0, 0, w, h);
			(Root, _close, BodyW, BodyH) = (box.gameObject, onClose, w - 48, h - 124);
			_title = Text(box, "", "title", 24, White, 24, 18, BodyW, 34, TextAlignmentOptions.Left);
			Body = Place(Node(box, "body"), 24, 64, BodyW, BodyH);
			_row = Place(Node(box, "buttons"), 24, h - 52, BodyW, 34);
		}

		/// <summary>
		/// False once Root is destroyed, since Unity's equality treats a destroyed object as null.
		/// </summary>
		internal bool Shown => Root != null && Root.activeSelf;
		internal void Show(bool on) { if (Root != null) Root.SetActive(on); }
		internal void SetTitle(string title) => _title.text = title;

		// A null label leaves its button out.
		internal void Buttons(string close, string primary, Action onPrimary, bool primaryOn, string extra, Action onExtra)
		{
			// Primary sits at the row's right end with the stronger line2 fill. Close goes 138 to
			// its left, or takes the right end when there is no primary. Extra sits at the left
			// edge. Each call adds buttons and leaves earlier ones in place.
			if (primary != null) Secondary(_row, primary, BodyW - 130, 0, 130, 34, onPrimary, primaryOn, 14).color = C("line2");
			if (close != null) Secondary(_row, close, BodyW - (primary == null ? 130 : 268), 0, 130, 34, _close, true, 14);
			if (extra != null) Secondary(_row, extra, 0, 0, 130, 34, onExtra, true, 14);
		}
	}

	internal static (Window, TMP_InputField) Ask(Transform parent, string title, string text, string fieldText, Action onClose)
	{
		Window win = null;
		// win is declared first so the close lambda can capture it. The lambda reads win only when
		// clicked, after the constructor has returned.
		win = new Window(parent, "dialog", 460, 250, () => { UnityEngine.Object.Destroy(win.Root); onClose?.Invoke(); });
		win.SetTitle(title);
		Para(win.Body, text, "lore", 15, White, 0, 0, win.BodyW, 70);
		// The field sits 10 below the 70-high paragraph. A null fieldText gives no field, so the
		// second value is null.
		return (win, fieldText == null ? null : Field(win.Body, 0, 80, win.BodyW, 34, fieldText));
	}

	internal static RectTransform Node(Transform parent, string name)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		return (RectTransform)go.transform;
	}

	/// <summary>
	/// Anchor and pivot go to the top-left corner and y is negated, since Unity's y grows upwards:
	/// Place(rt, 24, 64, w, h) gives anchoredPosition (24, -64).
	/// </summary>
	internal static RectTransform Place(RectTransform rt, float x, float y, float w, float h) => At(rt, 0, 1, x, -y, w, h);

	internal static RectTransform At(RectTransform rt, float ax, float ay, float x, float y, float w, float h)
	{
		(rt.anchorMin, rt.anchorMax, rt.pivot, rt.anchoredPosition, rt.sizeDelta) = (new(ax, ay), new(ax, ay), new(ax, ay), new(x, y), new(w, h));
		return rt;
	}

	internal static void Clear(RectTransform rt)
	{
		foreach (Transform child in rt) UnityEngine.Object.Destroy(child.gameObject);
	}

	internal static Image Img(Transform parent, Sprite sprite, Color color, string name)
	{
		var img = Node(parent, name).gameObject.AddComponent<Image>();
		(img.sprite, img.color) = (sprite, color);
		return img;
	}

	// The rounded, outlined art is missing, so line and radius go unused.
	internal static Image Box(Transform parent, string name, Color fill, Color line, float radius) => Img(parent, null, fill, name);

	internal static Button On(Image img, Action onClick)
	{
		var button = img.gameObject.AddComponent<Button>();
		// onClick is read through a lambda only at click time, so a null action fails only when
		// the button is pressed.
		button.onClick.AddListener(() => onClick());
		return button;
	}

	internal static TextMeshProUGUI Text(Transform parent, string text, string font, float size, Color color, float x, float y, float w, float h, TextAlignmentOptions align)
	{
		var t = Place(Node(parent, "text"), x, y, w, h).gameObject.AddComponent<TextMeshProUGUI>();
		(t.text, t.fontSize, t.color, t.alignment) = (text, size, color, align); // font: its art is missing
		return t;
	}

	internal static void Para(RectTransform parent, string text, string font, float size, Color color, float x, float y, float w, float h) =>
		Text(parent, text, font, size, color, x, y, w, h, TextAlignmentOptions.TopLeft);

	internal static TMP_InputField Field(Transform parent, float x, float y, float w, float h, string text)
	{
		var field = Place(Box(parent, "field", NoColor, C("line2"), 6).rectTransform, x, y, w, h).gameObject.AddComponent<TMP_InputField>();
		field.text = text;
		return field;
	}

	internal static Image Secondary(Transform parent, string label, float x, float y, float w, float h, Action onClick, bool on, float size)
	{
		var img = Box(parent, label, C("raised"), LineSoft, 6);
		On(img, onClick).interactable = on;
		Text(Place(img.rectTransform, x, y, w, h), label, "lore", size, White, 0, 0, w, h, TextAlignmentOptions.Center);
		return img;
	}

	internal static void Seg(RectTransform parent, float x, float y, float w, string[] labels, int picked, Action<int> onPick, float size)
	{
		// Splits w evenly between the labels and disables the picked segment to mark it. For
		// example, w 300 over three labels gives 100-wide segments at x, x+100 and x+200.
		foreach (var (label, i) in labels.Select((l, i) => (l, i)))
			Secondary(parent, label, x + i * w / labels.Length, y, w / labels.Length, 30, () => onPick(i), i != picked, size);
	}

	internal static void Acts(RectTransform row, float x, float w, bool right, params (string, Action, bool)[] acts)
	{
		// Buttons are 120 wide on a 128 step. From the left they start at x, x+128 and x+256. From
		// the right, the first one ends at x+w and each later one sits further left.
		foreach (var ((label, onClick, on), i) in acts.Select((a, i) => (a, i)))
			Secondary(row, label, right ? x + w - (i + 1) * 128 + 8 : x + i * 128, 0, 120, 34, onClick, on, 13);
	}
}

internal static class ElriviaLook
{
	internal static RectTransform Scroll(Transform parent, string name, float x, float y, float w, float h)
	{
		var view = Place(Node(parent, name), x, y, w, h);
		var content = Node(view, "content");
		(content.anchorMin, content.anchorMax, content.pivot) = (new(0, 1), new(1, 1), new(0, 1));
		view.gameObject.AddComponent<ScrollRect>().content = content;
		return content;
	}
}

// The art is missing: blank placeholders.
internal static class Glyphs
{
	static Sprite _triangle;
	internal static Sprite Triangle => _triangle != null ? _triangle : _triangle = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));
}
