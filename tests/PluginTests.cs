using Elrivia.Campfire;
using HarmonyLib;
using UnityEngine;
using Xunit;
using static Game;

public class PluginTests
{
    static int Patched => Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Count > 0);

    [Fact]
    public void LoadBindsEverySettingAndShowsTheScreenAFrameLater()
    {
        using var g = new Game(null, "Astrid");
        foreach (var key in "Order Slots CameraDistance Tab World Server Character HostServer Crossplay RememberPasswords Community".Split(' '))
            Assert.Contains("\n" + key + " = ", g.Config);
        Assert.Contains("## Camera distance to the selected character, as a share of Valheim's own preview distance.\n# Default value: 0.85\n", g.Config);
        Assert.Equal(5, Patched);
        Assert.Contains("[Start]", Screen);
        Loop.Step();
        Assert.Equal(["[Astrid] (off)", "[Up] (off)", "[Down] (off)", "[Play]", "[New]", "[Manage]", "Astrid @ 0.0,5.0"], Screen);
    }

    [Fact]
    public void WithNoCharacterValheimsPanelStays()
    {
        using var g = new Game(null);
        Loop.Step();
        Assert.Equal(["VALHEIM", "[Start]", "[New]"], Screen);
    }

    [Fact]
    public void UnloadTakesPatchesOffCancelsNewCharacterAndPutsValheimsPanelBack()
    {
        using var g = new Game(null, "Astrid");
        Loop.Step();
        Click("New");
        g.Dispose();
        Assert.Equal(0, Patched);
        Assert.Equal(["VALHEIM", "[Start]", "[New]"], Screen);
    }

    [Fact]
    public void CardsFollowOrderAndTheArrowsRewriteItAndMoveTheParty()
    {
        using var g = new Game(null, "Astrid", "Bjorn", "Cara");
        Plugin.Order.Value = "cara";
        Loop.Step();
        Assert.Equal(["[Cara] (off)", "[Astrid]", "[Bjorn]", "[Play]"], Screen.Where(l => !l.Contains("Up") && !l.Contains("Down")).Take(4));
        Assert.Contains("Cara @ 0.0,5.0", Screen);
        Click("Down #1");
        Assert.Contains("Order = astrid,cara,bjorn", g.Config);
        Assert.Contains("Cara @ -1.7,6.4", Screen);
    }

    [Fact]
    public void CtrlRReReadsSlots()
    {
        using var g = new Game(null, "Astrid");
        Loop.Step();
        File.WriteAllText(g.Data + "/BepInEx/config/elrivia.campfire.cfg", g.Config.Replace("Slots = 0,0;", "Slots = 2,3;"));
        Loop.Step(() => Loop.Press(KeyCode.R));
        Assert.Contains("Astrid @ 0.0,5.0", Screen);
        Loop.Step(() => Loop.Press(KeyCode.LeftControl, KeyCode.R));
        Assert.Contains("Astrid @ 2.0,8.0", Screen);
    }

    [Fact]
    public void ValheimMakesTheCharacterNamedInTheView()
    {
        using var g = new Game(null, "Astrid");
        Loop.Step();
        Click("New");
        Click("Create");
        Assert.Contains("That name can't be used", Screen);
        Loop.Type("Dagny");
        Click("Create");
        Assert.True(File.Exists(g.Data + "/Characters/dagny.fch"));
        Assert.Contains("[Dagny]", Screen);
    }

    [Fact]
    public void PlayRemembersTheCharacterAndTheBarFollowsTheLoad()
    {
        using var g = new Game(null, "Astrid", "Bjorn");
        Loop.Step();
        Click("Bjorn");
        Click("Play");
        Assert.Contains("Character = bjorn", g.Config);
        Click("Start world");
        Loop.Step();
        Assert.Contains("Loading 12%", Screen);
        for (int i = 0; i < 7; i++) Loop.Step();
        Assert.Equal(["In the world as Bjorn"], Screen);
    }

    [Fact]
    public void APasswordThatGotInIsStoredEncryptedAndFilledInNextTime()
    {
        var g = new Game(null, "Astrid");
        Join(g, "wrong");
        Assert.Contains("Incorrect password", Screen);
        Join(g, "ember");
        g.Dispose();
        Assert.DoesNotContain("ember", File.ReadAllText(g.Data + "/prefs.txt"));
        using var again = Join(new Game(g.Data), null);
        Assert.Equal("<ember>", Screen.Last(l => l.StartsWith('<')));
        Click("Cancel");
        Plugin.RememberPasswords.Value = false;
        Join(again, null);
        Assert.Equal("<>", Screen.Last(l => l.StartsWith('<')));
    }

    static Game Join(Game g, string password)
    {
        Loop.Step();
        if (!Screen.Contains("[Join]")) Click("Play");
        Loop.Type("localhost");
        Click("Join");
        if (password == null) return g;
        Loop.Type(password);
        Click("Join");
        return g;
    }
}
