using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Elrivia.Campfire.CampfireUi;

namespace Elrivia.Campfire;

// A loading bar over the scene change that Valheim starts when a world loads.
[HarmonyPatch(typeof(SceneManager), nameof(SceneManager.LoadSceneAsync))]
internal static class LoadBar
{
    static AsyncOperation _op;
    static GameObject _root;
    static RectTransform _fill;
    static TextMeshProUGUI _label;

    static void Postfix(AsyncOperation __result) => _op = __result;

    internal static void Tick()
    {
        if (_op == null) return;
        if (_op.isDone)
        {
            Unload();
            return;
        }
        if (_root == null)
        {
            var canvas = RootCanvas(null, "campfire.loading", 100);
            UnityEngine.Object.DontDestroyOnLoad(_root = canvas.gameObject); // the menu it starts from goes with the scene
            At(Img(canvas, LoadingArt.Picture, White, "art").rectTransform, 0.5f, 0.5f, 0, 0, 1920, 1080);
            var bar = At(Img(canvas, null, C("raised"), "bar").rectTransform, 0.5f, 0, 0, 80, 600, 12);
            _fill = Img(bar, null, C("accent"), "fill").rectTransform;
            _label = Text(bar, "", "mono", 13, C("mute"), 0, -28, 600, 20, TextAlignmentOptions.Center);
        }
        Place(_fill, 0, 0, 600 * _op.progress, 12);
        _label.text = "Loading " + (int)(_op.progress * 100) + "%";
    }

    internal static void Unload()
    {
        _op = null;
        if (_root != null) UnityEngine.Object.Destroy(_root);
    }
}

// The picture behind the loading bar, made on first use; the art is missing, so a blank placeholder.
internal static class LoadingArt
{
    static Sprite _picture;

    internal static Sprite Picture => _picture != null ? _picture : _picture = Glyphs.Blank(16, 9);

    internal static void Unload()
    {
        if (_picture == null) return;
        UnityEngine.Object.Destroy(_picture.texture);
        UnityEngine.Object.Destroy(_picture);
    }
}
