using Elrivia.Campfire;
using HarmonyLib;
using UnityEngine;
using Xunit;
using static Game;

public class PluginTests
{
    [Fact]
    public void LoadWritesEverySettingAndShowsTheScreenAFrameLater()
    {
        using var g = new Game(null, "Astrid");
        string cfg = File.ReadAllText(g.Config);
        foreach (var key in "Order Slots CameraDistance Tab World Server Character HostServer Crossplay RememberPasswords Community".Split(' '))
            Assert.Contains("\n" + key + " = ", cfg);
        Assert.Contains("## Camera distance to the selected character, as a share of Valheim's own preview distance.\n# Default value: 0.85\n", cfg);
        Assert.Contains("[Start]", Screen);
        Loop.Step();
        Assert.Equal(["Astrid", "[Astrid]", "[Up] (off)", "[Down] (off)", "[Play]", "[New]", "[Manage]", "Astrid @ 0.0,5.0"], Screen);
    }

    [Fact]
    public void WithNoCharactersValheimsPanelStays()
    {
        using var g = new Game(null);
        Loop.Step();
        Assert.Equal(["VALHEIM", "[Start]", "[New]", "No characters"], Screen);
    }

    [Fact]
    public void UnloadTakesPatchesOffCancelsNewCharacterAndPutsValheimsPanelBack()
    {
        using var g = new Game(null, "Astrid");
        Loop.Step();
        Click("New");
        Assert.Equal(5, Patched);
        g.Unload();
        Assert.Equal(0, Patched);
        Assert.Equal(["VALHEIM", "[Start]", "[New]", "Astrid"], Screen);
    }

    [Fact]
    public void CardsFollowOrderAndArrowsRewriteOrderAndTheParty()
    {
        using var g = new Game(null, "Astrid", "Bjorn", "Cara");
        Plugin.Order.Value = "cara";
        Loop.Step();
        Assert.Equal(["[Cara]", "[Astrid]", "[Bjorn]", "Cara @ 0.0,5.0", "Astrid @ -1.7,6.4"], Screen.Where(l => l is "[Astrid]" or "[Bjorn]" or "[Cara]" || l.Contains('@')).Take(5));
        Click("Down #1");
        Assert.Contains("Order = astrid,cara,bjorn", File.ReadAllText(g.Config));
        Assert.Contains("Cara @ -1.7,6.4", Screen);
    }

    [Fact]
    public void CtrlRReReadsSlots()
    {
        using var g = new Game(null, "Astrid");
        Loop.Step();
        File.WriteAllText(g.Config, File.ReadAllText(g.Config).Replace("Slots = 0,0;", "Slots = 2,3;"));
        Loop.Step(() => Loop.Press(KeyCode.R));
        Assert.Contains("Astrid @ 0.0,5.0", Screen);
        Loop.Step(() => Loop.Press(KeyCode.LeftControl, KeyCode.R));
        Assert.Contains("Astrid @ 2.0,8.0", Screen);
    }

    [Fact]
    public void ValheimMakesTheNewCharacterNamedInTheView()
    {
        using var g = new Game(null, "Astrid");
        Loop.Step();
        Click("New");
        Click("Create");
        Assert.Contains("That name can't be used", Screen);
        Loop.Type("Dagny");
        Click("Create");
        Assert.True(File.Exists(Path.Combine(g.Data, "Characters/dagny.fch")));
        Assert.Contains("[Dagny]", Screen);
        Assert.DoesNotContain("[Create]", Screen);
    }

    [Fact]
    public void PlayRemembersTheCharacterAndTheBarFollowsTheLoad()
    {
        using var g = new Game(null, "Astrid", "Bjorn");
        Loop.Step();
        Click("Bjorn");
        Click("Play");
        Assert.Contains("Character = bjorn", File.ReadAllText(g.Config));
        Click("Start world");
        Assert.Contains("Loading 0%", Screen);
        Loop.Step();
        Assert.Contains("Loading 12%", Screen);
        for (int i = 0; i < 7; i++) Loop.Step();
        Assert.Equal(["In the world as Bjorn"], Screen);
    }

    [Fact]
    public void APasswordThatGotInIsStoredEncryptedAndFilledInNextTime()
    {
        string prefs;
        using (var g = new Game(null, "Astrid"))
        {
            prefs = Path.Combine(g.Data, "prefs.txt");
            Loop.Step();
            Click("Play");
            Join("wrong");
            Assert.Contains("Incorrect password", Screen);
            Assert.False(File.Exists(prefs));
            Join("ember");
        }
        Assert.StartsWith("campfire.password.localhost=", File.ReadAllText(prefs));
        Assert.DoesNotContain("ember", File.ReadAllText(prefs));
        using (new Game(Path.GetDirectoryName(prefs)))
        {
            Loop.Step();
            Click("Play");
            Join(null);
            Assert.Equal("ember", FejdStartup.instance.m_passwordInput.text);
            Assert.Equal("<ember>", Screen.Last(l => l.StartsWith('<')));
            Click("Cancel");
            Plugin.RememberPasswords.Value = false;
            Join(null);
            Assert.Equal("", FejdStartup.instance.m_passwordInput.text);
        }
    }

    static int Patched => Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Count > 0);

    static void Join(string password)
    {
        Loop.Type("localhost");
        Click("Join");
        if (password == null) return;
        Loop.Type(password);
        Click("Join");
    }
}
