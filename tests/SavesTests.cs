using UnityEngine;
using Xunit;
using static Game;

// Worlds: Peak in the cloud today; Meadow, 1.5 KB, yesterday, with a backup; Swamp here and, older, in
// the cloud; Ruin, empty so corrupt, last year; Gone, deleted, with its backup left.
public class SavesTests : IDisposable
{
    readonly Game g = new(null, "Astrid");

    public SavesTests()
    {
        g.Put("cloud/Worlds/Peak.db", "peak");
        g.Put("Worlds/Meadow.db", new string('m', 1024), 1);
        g.Put("Worlds/Meadow.fwl", new string('m', 512), 1);
        g.Put("Worlds/Meadow_backup_1.db", "old", 3);
        g.Put("Worlds/Swamp.db", "swamp", 2);
        g.Put("cloud/Worlds/Swamp.db", "swamp", 3);
        g.Put("Worlds/Ruin.db", "", 400);
        g.Put("Worlds/Gone_backup_1.db", "gone", 5);
        Loop.Step();
        Click("Manage");
        Click("Worlds");
    }

    public void Dispose() => g.Dispose();
    bool Exists(string file) => File.Exists(Path.Combine(g.Data, file));

    [Fact]
    public void ListsNewestFirstWithPlaceSizeBackupsAndDate()
    {
        string[] cards = ["[Peak]", "[Meadow]", "[Swamp]", "[Ruin]", "[Gone (deleted)]"];
        Assert.Equal(cards, Screen.Where(cards.Contains));
        Assert.Contains("Local · 1.5 KB (1.5 KB with backups) · Yesterday", Screen);
        Assert.Contains("Local · 0 B · " + DateTime.Today.AddDays(-400).ToString("yyyy-MM-dd"), Screen);
        Assert.Contains(Screen, l => l.StartsWith("Cloud 9 B of 100.0 MB · "));
        Click("Meadow");
        Assert.Contains("Meadow_backup_1", Screen);
        g.Put("Worlds/Fresh.db", "new");
        Click("Refresh");
        Assert.Equal("[Fresh]", Screen[4]);
    }

    [Fact]
    public void DeletesABackupAndTheSaveByNameAfterCopyingThem()
    {
        g.Put("campfire-backups", "in the way");
        Click("Meadow");
        Click("Delete #1");
        Click("Delete");
        Assert.StartsWith("That failed: ", Screen[0]);
        File.Delete(g.Data + "/campfire-backups");
        Click("Delete #1");
        Click("Delete");
        Assert.False(Exists("Worlds/Meadow_backup_1.db"));
        Click("Delete #1");
        Loop.Type("meadow");
        Click("Delete save");
        Assert.True(Exists("Worlds/Meadow.db"));
        Loop.Type("Meadow");
        Click("Delete save");
        Assert.False(Exists("Worlds/Meadow.db"));
        Assert.Equal(3, Directory.GetFiles(g.Data + "/campfire-backups").Length);
    }

    [Fact]
    public void RestoresOverTheSaveAfterCopyingItAndBringsBackADeletedOne()
    {
        Click("Meadow");
        Click("Restore");
        Click("Restore");
        Assert.Equal("old", File.ReadAllText(g.Data + "/Worlds/Meadow.db"));
        Assert.Equal(1024, new FileInfo(Directory.GetFiles(g.Data + "/campfire-backups", "*.db").Single()).Length);
        Click("Gone (deleted)");
        Click("Restore #2");
        Click("Restore");
        Assert.True(Exists("Worlds/Gone.db"));
    }

    [Fact]
    public void MovesToTheCloudAndBackUnlessItIsThereCorruptOrTooBig()
    {
        Click("Swamp");
        Click("Move to cloud");
        Assert.Equal("Swamp already exists there", Screen[0]);
        Click("Ruin");
        Click("Move to cloud #2");
        Assert.Equal("Ruin is corrupt and can't be moved", Screen[0]);
        Click("Meadow");
        Environment.SetEnvironmentVariable("VALHEIM_CLOUD_BYTES", "1000");
        Click("Move to cloud #2");
        Assert.Equal("Not enough Steam cloud space", Screen[0]);
        Environment.SetEnvironmentVariable("VALHEIM_CLOUD_BYTES", null);
        Click("Move to cloud #2");
        Assert.True(Exists("cloud/Worlds/Meadow.fwl"));
        Environment.SetEnvironmentVariable("VALHEIM_CLOUD_BYTES", "0");
        Click("Move to local #1");
        Assert.True(Exists("Worlds/Meadow.fwl"));
        Assert.DoesNotContain("[Move to cloud]", Screen);
    }

    [Fact]
    public void OpensTheSavesFolder()
    {
        Click("Peak");
        Click("Open folder");
        Assert.Equal("Opened " + g.Data + "/cloud/Worlds", Screen[0]);
    }
}
