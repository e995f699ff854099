using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Elrivia.Campfire;

// A loading bar over the scene change that Valheim starts when a world loads.
[HarmonyPatch(typeof(SceneManager), nameof(SceneManager.LoadSceneAsync))]
internal static class LoadBar
{
    const float W = 600;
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
        if (_root == null) Build();
        CampfireUi.Place(_fill, 0, 0, W * _op.progress, 12);
        _label.text = "Loading " + (int)(_op.progress * 100) + "%";
    }

    static void Build()
    {
        var canvas = CampfireUi.RootCanvas(null, "campfire.loading", 100);
        // Kept through the scene change, which destroys the menu it starts from.
        UnityEngine.Object.DontDestroyOnLoad(canvas.gameObject);
        _root = canvas.gameObject;
        CampfireUi.At(CampfireUi.Img(canvas, LoadingArt.Picture, CampfireUi.White, "art").rectTransform, 0.5f, 0.5f, 0, 0, 1920, 1080);
        var track = CampfireUi.Img(canvas, null, CampfireUi.C("raised"), "bar");
        CampfireUi.At(track.rectTransform, 0.5f, 0, 0, 80, W, 12);
        _fill = CampfireUi.Img(track.transform, null, CampfireUi.C("accent"), "fill").rectTransform;
        _label = CampfireUi.Text(track.transform, "", "mono", 13, CampfireUi.C("mute"), 0, -28, W, 20, TextAlignmentOptions.Center);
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
