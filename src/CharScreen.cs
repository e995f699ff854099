/*
 * Replaces Valheim's character selection with a canvas of character cards. The Harmony postfix on
 * ShowCharacterSelection opens it whenever any profile exists. Show builds the canvas once under
 * the menu object, then clears and rebuilds the card list on each call. Card order follows the
 * Order setting, the chosen filename lives in _sel and is saved as LastCharacter on Play, and
 * Party sets up previews of the first four characters. Toast only stores a string, which Tick
 * shows for three seconds while it places the camera in front of the selected preview.
 */
using System.Globalization;
using HarmonyLib;
using TMPro;
using UnityEngine;
using static Elrivia.Campfire.CampfireUi;

namespace Elrivia.Campfire;

// In place of Valheim's select panel.
internal static class CharScreen
{
	static GameObject _root;
	static RectTransform _main;
	static TextMeshProUGUI _toast;
	static string _sel, _pending;
	static float _toastUntil;

	internal static Transform Root => _root.transform;
	internal static bool Visible => _root != null && _root.activeSelf;

	internal static void Show()
	{
		var f = FejdStartup.instance;
		if (_root == null)
		{
			// Under Valheim's menu, so that a scene change destroys it with the menu.
			(_root = Node(f.transform, "campfire").gameObject).AddComponent<Canvas>();
			_main = Node(Root, "main");
			_toast = Text(Root, "", "lore", 15, White, 40, 720, 600, 30, TextAlignmentOptions.Left);
			_sel = Plugin.LastCharacter.Value;
		}
		f.m_selectCharacterPanel.SetActive(false);
		_root.SetActive(true);
		_main.gameObject.SetActive(true);
		Clear(_main);
		var list = Ordered();
		// Keeps the selection if its file is still listed, else takes the first profile. With no
		// profiles, _sel becomes null and Play is disabled.
		_sel = (list.FirstOrDefault(p => p.GetFilename() == _sel) ?? list.FirstOrDefault())?.GetFilename();
		for (int i = 0; i < list.Count; i++)
		{
			// Each card needs its own copy, because the lambdas would otherwise all share i, which
			// equals list.Count by the time they run.
			int idx = i;
			string file = list[i].GetFilename();
			var card = Box(_main, file, C("raised"), file == _sel ? C("line2") : LineSoft, 10);
			Place(card.rectTransform, 40, 40 + i * 64, 360, 56);
			On(card, () => { _sel = file; Show(); }).interactable = file != _sel;
			Text(card.transform, list[i].GetName(), "title", 19, White, 14, 0, 220, 56, TextAlignmentOptions.Left);
			Secondary(card.transform, "Up", 246, 13, 50, 30, () => Move(idx, -1), i > 0, 12);
			Secondary(card.transform, "Down", 300, 13, 50, 30, () => Move(idx, 1), i < list.Count - 1, 12);
		}
		// The row goes under the last card. Cards sit 64 apart from y 40, so with three cards the
		// last one ends at 224 and the row starts at 242.
		Acts(Place(Node(_main, "buttons"), 40, 50 + list.Count * 64, 360, 34), 0, 360, false, ("Play", Play, _sel != null), ("New", New, true), ("Manage", Manage, true));
		Party.Rebuild();
	}

	// Those in Order first, the rest after (IndexOf's -1 is uint's largest).
	internal static List<PlayerProfile> Ordered()
	{
		// With Order "b, a" and profiles a, b, c, the keys are 1, 0 and 4294967295, which gives b,
		// a, c. Profiles missing from Order keep SaveSystem's order, because OrderBy is stable.
		var order = Plugin.Order.Value.Split(',').Select(s => s.Trim()).ToList();
		return SaveSystem.GetAllPlayerProfiles().OrderBy(p => (uint)order.IndexOf(p.GetFilename())).ToList();
	}

	static void Move(int i, int by)
	{
		// Swaps within the full ordered list and writes all of it back, so after one move every
		// profile is named in Order. Up is off on the first card and Down on the last, so i + by
		// stays in range.
		var files = Ordered().Select(p => p.GetFilename()).ToList();
		(files[i], files[i + by]) = (files[i + by], files[i]);
		Plugin.Order.Value = string.Join(",", files);
		Show();
	}

	static void Play()
	{
		FejdStartup.instance.SelectProfile(Plugin.LastCharacter.Value = _sel);
		_root.SetActive(false);
		FejdStartup.instance.OnCharacterStart();
	}

	static void New()
	{
		_main.gameObject.SetActive(false);
		NewCharView.Open();
	}

	static void Manage()
	{
		_main.gameObject.SetActive(false);
		SavesView.Open(false);
	}

	internal static void Unload()
	{
		if (_root != null) UnityEngine.Object.Destroy(_root);
		Party.Clear();
		Fejd.TitleTick();
	}

	internal static void Tick()
	{
		// Exchange takes and clears the waiting toast in one step, so a toast set from the worker
		// thread is shown once.
		if (Interlocked.Exchange(ref _pending, null) is string toast) (_toast.text, _toastUntil) = (toast, Time.unscaledTime + 3);
		_toast.gameObject.SetActive(Time.unscaledTime < _toastUntil);
		var f = FejdStartup.instance;
		if (_sel != null && Party.Placed.TryGetValue(_sel, out var at))
			f.m_camera.position = at.transform.position - f.m_camera.forward * (Plugin.CamDistance.Value * f.m_previewDistance);
	}

	// Called from SavesView's worker thread too, so Tick shows it.
	internal static void Toast(string text) => _pending = text;

	internal static void Confirm(string title, string text, string ok, Action action) => Dialog(title, text, ok, null, action);

	internal static void ConfirmByName(string title, string text, string name, Action action) =>
		Dialog(title, text + " Type " + name + " to confirm.", title, name, action);

	static void Dialog(string title, string text, string ok, string name, Action action)
	{
		var (win, typed) = Ask(Root, title, text, name == null ? null : "", null);
		win.Buttons("Cancel", ok, () =>
		{
			// A wrong or empty name leaves the dialog open and runs nothing. The match is exact
			// and case-sensitive.
			if (typed != null && typed.text != name) return;
			UnityEngine.Object.Destroy(win.Root);
			action();
		}, true, null, null);
	}

	// Valheim's own new-character widgets would stand over the view.
	internal static void HideForeign(bool hide = true)
	{
		foreach (Transform widget in FejdStartup.instance.m_newCharacterPanel.transform) widget.gameObject.SetActive(!hide);
	}
}

// The first four characters, at Slots around Valheim's character spot.
internal static class Party
{
	internal static readonly Dictionary<string, GameObject> Placed = new();

	internal static void Rebuild()
	{
		Clear();
		var f = FejdStartup.instance;
		// Slots holds x,z pairs separated by ';' and parsed with the invariant culture. x goes
		// along the camera's right and z along its forward. Zip stops at the shorter of the
		// profile and slot lists.
		var at = Plugin.Slots.Value.Split(';').Select(s => s.Split(',').Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray());
		foreach (var (p, xz) in CharScreen.Ordered().Zip(at).Take(4))
			Placed[p.GetFilename()] = f.MakePreview(p, f.m_characterSpot.position + f.m_camera.right * xz[0] + f.m_camera.forward * xz[1]);
	}

	internal static void Clear()
	{
		foreach (var g in Placed.Values) UnityEngine.Object.Destroy(g);
		Placed.Clear();
	}
}

[HarmonyPatch(typeof(FejdStartup), nameof(FejdStartup.ShowCharacterSelection))]
internal static class Fejd
{
	static void Postfix()
	{
		// Runs after Valheim has shown its own panel, which Show then hides. With no profiles,
		// Valheim's panel stays.
		if (SaveSystem.GetAllPlayerProfiles().Count > 0) CharScreen.Show();
	}

	internal static void TitleTick()
	{
		if (FejdStartup.instance != null) FejdStartup.instance.m_menuTitle.SetActive(!CharScreen.Visible);
	}
}

// Over Valheim's own new-character panel; Valheim makes the character.
internal static class NewCharView
{
	static Window _win;

	internal static bool Visible => _win != null && _win.Shown;

	internal static void Open()
	{
		var f = FejdStartup.instance;
		f.OnNewCharacter();
		(_win, var name) = Ask(CharScreen.Root, "New character", "Name", "", f.OnNewCharacterCancel);
		_win.Buttons("Cancel", "Create", () => { f.m_newCharacterName.text = name.text; f.OnNewCharacterDone(); }, true, null, null);
	}

	internal static void Hide()
	{
		if (_win == null) return;
		UnityEngine.Object.Destroy(_win.Root);
		_win = null;
		CharScreen.HideForeign(false);
	}

	internal static void Tick()
	{
		// Once Valheim's panel closes, whether the character was created or the dialog cancelled,
		// the dialog goes and the card list is rebuilt.
		if (FejdStartup.instance.m_newCharacterPanel.activeSelf) return;
		Hide();
		CharScreen.Show();
	}
}
