/*
 * Shows a window listing world or character saves with their backups, and runs cloud/local moves,
 * restores and deletes on them. Open builds the window the first time it is needed and picks the
 * save type. Reload refreshes Valheim's save cache on a BackgroundWorker, then Paint rebuilds the
 * whole list from it. Each action button first calls Pick to store the chosen save and backup
 * index in static fields, which Delete, Restore and Move then read. The work goes through Busy,
 * which allows one operation at a time, and finishes in Done, which refreshes the cache, clears
 * the selection and repaints.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Elrivia.Campfire;

// Worlds/Characters > Manage: move a save between cloud and local, restore
// backups, delete.
internal static class SavesView
{
    /// <summary>
    /// Window width; the height of 860 is passed next to it in Build.
    /// </summary>
    const float W = 640;

    static CampfireUi.Window _win;
    static RectTransform _tabs, _list, _hint;
    static SaveDataType _type = SaveDataType.World;
    static SaveWithBackups _sel;      // the selected save
    static int _backup = -1;          // -1 acts on the save, else an index into BackupFiles
    /// <summary>
    /// Names of the cards whose backup list is expanded. It is keyed by name, so it survives
    /// repaints and tab switches, and it is never cleared.
    /// </summary>
    static readonly HashSet<string> _open = new();
    /// <summary>
    /// True while a BackgroundWorker runs; Paint draws action buttons disabled while it is set.
    /// </summary>
    static bool _busy;

    internal static bool Shown => _win != null && _win.Shown;

    internal static void Hide()
    {
        if (_win != null) _win.Show(false);
    }

    internal static void Open(bool worlds)
    {
        // Rebuilt when no window exists yet or its root object is gone.
        if (_win == null || _win.Root == null) Build();
        _type = worlds ? SaveDataType.World : SaveDataType.Character;
        _sel = null;
        _backup = -1;
        _win.Show(true);
        Reload();
    }

    static void Build()
    {
        // Closing the window brings CharScreen back.
        _win = new CampfireUi.Window(CharScreen.Root, "saves", W, 860, () =>
        {
            _win.Show(false);
            CharScreen.Show();
        });
        _win.SetTitle("Manage saves");
        _win.Buttons("Close", null, null, false, "Refresh", Reload);
        _tabs = CampfireUi.Place(CampfireUi.Node(_win.Body, "tabs"), 0, 0, 280, 30);
        // List height leaves 42 units above for the tabs and 34 below for the 26-unit hint row.
        _list = ElriviaLook.Scroll(_win.Body, "list", 0, 42, _win.BodyW, _win.BodyH - 42 - 34);
        _hint = CampfireUi.Place(CampfireUi.Node(_win.Body, "hint"), 0, _win.BodyH - 26, _win.BodyW, 26);
    }

    static void Reload()
    {
        // Refreshing the cache runs off the main thread; Paint runs when it completes.
        Busy("Reading saves…", SaveSystem.ForceRefreshCache, Paint);
    }

    static void Paint()
    {
        // A worker can finish after the window has been destroyed, so Paint does nothing then.
        if (_win == null || _win.Root == null) return;
        CampfireUi.Clear(_tabs);
        // Index 0 is Worlds and 1 is Characters. Switching tabs resets the selection and repaints
        // from the cached saves without a reload.
        CampfireUi.Seg(_tabs, 0, 0, 280, new[] { "Worlds", "Characters" }, _type == SaveDataType.World ? 0 : 1,
            i =>
            {
                _type = i == 0 ? SaveDataType.World : SaveDataType.Character;
                _sel = null;
                _backup = -1;
                Paint();
            }, 13.5f);

        CampfireUi.Clear(_list);
        float w = _win.BodyW, y = 0;
        // Newest first; deleted saves sort as DateTime.MinValue, so they sink to the bottom.
        var saves = SaveSystem.GetSavesByType(_type)
            .OrderByDescending(s => s.IsDeleted ? DateTime.MinValue : s.PrimaryFile.LastModified)
            .ToList();
        foreach (SaveWithBackups save in saves)
        {
            bool open = _open.Contains(save.Name);
            SaveFile[] backups = save.BackupFiles;
            // A deleted save has no primary file, so its source comes from its first backup, or is
            // Local when there are no backups.
            FileHelpers.FileSource src = save.IsDeleted
                ? (backups.FirstOrDefault()?.m_source ?? FileHelpers.FileSource.Local)
                : save.PrimaryFile.m_source;
            var card = CampfireUi.Box(_list, save.Name, CampfireUi.C("raised"),
                open ? CampfireUi.C("line2") : CampfireUi.LineSoft, 10);
            // The card itself takes no pointer hits; clicks land on the header box laid over it.
            card.raycastTarget = false;

            // header (clicking it toggles the backup list)
            var head = CampfireUi.Box(card.transform, "head", CampfireUi.NoColor, CampfireUi.NoColor, 1);
            CampfireUi.Place(head.rectTransform, 0, 0, w, 62);
            CampfireUi.On(head, () =>
            {
                // Remove returns false when the name wasn't there, so the same click either
                // collapses or expands the card.
                if (!_open.Remove(save.Name)) _open.Add(save.Name);
                Paint();
            });
            CampfireUi.Text(head.transform, save.IsDeleted ? save.Name + " (deleted)" : save.Name, "title", 19,
                CampfireUi.White, 12, 5, w - 150, 30, TextAlignmentOptions.Left);
            // Gives, for example, "Local · 1.5 MB (2.0 MB with backups) · Today 14:05", or
            // "Deleted · backups only".
            string sub = (save.IsDeleted ? "Deleted · backups only" : (FileSourceHelper.IsCloud(src) ? "Cloud" : "Local") + " · " + Size(save.PrimaryFile.Size)
                + (backups.Length > 0 ? " (" + Size(save.SizeWithBackups) + " with backups)" : "")
                + " · " + When(save.PrimaryFile.LastModified));
            CampfireUi.Text(head.transform, sub, "lore", 13, CampfireUi.C("mute"), 12, 32, w - 150, 24, TextAlignmentOptions.Left);
            CampfireUi.Text(head.transform, backups.Length + " backup" + (backups.Length == 1 ? "" : "s"),
                "mono", 12, CampfireUi.C("dim"), w - 140, 0, 116, 62, TextAlignmentOptions.Right);
            var chev = CampfireUi.Img(head.transform, Glyphs.Triangle, CampfireUi.C("mute"), "open");
            CampfireUi.At(chev.rectTransform, 1, 0.5f, -10, 0, 8, 8);
            // The chevron points down when the card is open and sideways when it is closed.
            chev.transform.localEulerAngles = new Vector3(0, 0, open ? 180 : -90);

            // Running card height, starting below the 62-unit header and growing by 36 for each
            // backup row.
            float by = 62;
            if (open)
            {
                for (int j = 0; j < backups.Length; j++)
                {
                    // A per-iteration copy, because a lambda capturing j would see the loop's
                    // final value.
                    int idx = j;
                    SaveFile f = backups[j];
                    CampfireUi.Place(CampfireUi.Img(card.transform, null, CampfireUi.C("line2"), "line").rectTransform, 12, by, 2, 32);
                    CampfireUi.Text(card.transform, f.Name, "mono", 12, CampfireUi.C("dim"),
                        24, by, w - 24 - 290, 32, TextAlignmentOptions.Left);
                    CampfireUi.Text(card.transform, Size(f.Size) + " · " + When(f.LastModified), "mono", 11, CampfireUi.C("mute"),
                        w - 290 - 4 - 120, by, 120, 32, TextAlignmentOptions.Right);
                    // Buttons are laid out right to left. With w = 600, Delete sits at 528,
                    // Restore at 454, and the move button, if shown, at 350.
                    float bx = w - 12;
                    bx -= 60;
                    CampfireUi.Secondary(card.transform, "Delete", bx, by + 2, 60, 28, () => { Pick(save, idx); Delete(f); }, !_busy, 12);
                    bx -= 74;
                    CampfireUi.Secondary(card.transform, "Restore", bx, by + 2, 70, 28, () => { Pick(save, idx); Restore(f); }, !_busy, 12);
                    if (CanMove(f))
                    {
                        bx -= 104;
                        CampfireUi.Secondary(card.transform, MoveLabel(f), bx, by + 2, 100, 28, () => { Pick(save, idx); Move(f); }, !_busy, 12);
                    }
                    by += 36;
                }
                if (backups.Length == 0)
                {
                    CampfireUi.Text(card.transform, "No backups yet.", "lore", 13, CampfireUi.C("mute"), 12, by - 4, w - 24, 24, TextAlignmentOptions.Left);
                    by += 26;
                }
                // Actions on the save itself only exist while its primary file exists. "Open
                // folder" stays enabled even while a job runs.
                if (!save.IsDeleted)
                {
                    SaveFile f = save.PrimaryFile;
                    var row = CampfireUi.Place(CampfireUi.Node(card.transform, "acts"), 12, by + 4, w - 24, 34);
                    var acts = new List<(string, Action, bool)>();
                    if (CanMove(f)) acts.Add((MoveLabel(f), () => { Pick(save, -1); Move(f); }, !_busy));
                    acts.Add(("Open folder", () => OpenFolder(f), true));
                    acts.Add(("Delete", () => { Pick(save, -1); Delete(f); }, !_busy));
                    CampfireUi.Acts(row, 0, w - 24, false, acts.ToArray());
                    by += 38;
                }
                by += 12;
            }
            // The card is sized only after its rows are counted.
            CampfireUi.Place(card.rectTransform, 0, y, w, by);
            y += by + 6;
        }
        if (saves.Count == 0)
            CampfireUi.Para(_list, "No saves here.", "lore", 14, CampfireUi.C("mute"), 2, 4, w, 30);

        // The scroll content is sized to every card plus a 6-unit gap after each one.
        _list.sizeDelta = new Vector2(0, y);
        PaintHint();
    }

    /// <summary>
    /// Must run before Delete, Restore or Move, since they read _sel and _backup rather than taking
    /// the save as an argument.
    /// </summary>
    static void Pick(SaveWithBackups save, int backup)
    {
        _sel = save;
        _backup = backup;
    }

    // A save can move when cloud storage is on, or back out of the cloud.
    static bool CanMove(SaveFile f) =>
        FileHelpers.CloudStorageSupportedAndEnabled || !FileSourceHelper.IsNotCloud(f.m_source);

    static string MoveLabel(SaveFile f) =>
        FileSourceHelper.IsNotCloud(f.m_source) ? "Move to cloud" : "Move to local";

    /// <summary>
    /// Examples: "Today 14:05", "Yesterday", "Mar 4" within this year, and "2022-11-30" for an
    /// earlier year.
    /// </summary>
    static string When(DateTime t)
    {
        DateTime now = DateTime.Today;
        if (t.Date == now) return "Today " + t.ToString("HH:mm");
        if (t.Date == now.AddDays(-1)) return "Yesterday";
        return t.Year == now.Year ? t.ToString("MMM d", CultureInfo.InvariantCulture) : t.ToString("yyyy-MM-dd");
    }

    static void PaintHint()
    {
        CampfireUi.Clear(_hint);
        string txt = "Before any delete, move or restore a copy goes to campfire-backups";
        if (FileHelpers.CloudStorageSupportedAndEnabled)
        {
            ulong used = FileHelpers.GetTotalCloudUsage(), cap = FileHelpers.GetTotalCloudCapacity();
            // With a capacity of 0 reported, only "Cloud" is shown.
            txt = (cap > 0 ? "Cloud " + Size(used) + " of " + Size(cap) : "Cloud")
                + " · before any delete, move or restore a copy goes to campfire-backups";
        }
        CampfireUi.Text(_hint, txt, "mono", 11.5f, CampfireUi.C("mute"), 0, 0, _win.BodyW, 26, TextAlignmentOptions.Left);
    }

    static void OpenFolder(SaveFile f)
    {
        string dir = null;
        try
        {
            // A chunked save points at its directory, otherwise at its first file. A relative path
            // is resolved under DataDir after its leading slashes are stripped. Trailing slashes
            // are trimmed so that GetDirectoryName returns the folder holding the file or chunk
            // directory.
            string path = f.IsChunked ? f.ChunkedDirectory : f.AllPaths.FirstOrDefault();
            if (!string.IsNullOrEmpty(path))
                dir = Path.GetDirectoryName((Path.IsPathRooted(path) ? path : Path.Combine(SaveBackup.DataDir, path.TrimStart('/', '\\'))).TrimEnd('/', '\\'));
        }
        catch (Exception e) { Log.Warn("open folder: " + e.Message); }
        // Falls back to the data folder when the path can't be found or resolved.
        if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) dir = SaveBackup.DataDir;
        Application.OpenURL("file://" + dir);
        CharScreen.Toast("Opened " + dir);
    }

    static void Delete(SaveFile f)
    {
        Action go = () => Busy("Deleting…", () => SaveSystem.Delete(f), Done);
        // A backup needs only a plain confirm. Deleting a save goes through ConfirmByName with the
        // save's name.
        if (_backup >= 0)
            CharScreen.Confirm("Delete backup", "Delete the backup " + f.Name + "? A copy goes to campfire-backups first.", "Delete", go);
        else
            CharScreen.ConfirmByName("Delete save", _sel.Name + " will be deleted, its backups stay.", _sel.Name, go);
    }

    static void Restore(SaveFile backup)
    {
        CharScreen.Confirm("Restore backup",
            _sel.IsDeleted ? "Bring " + _sel.Name + " back from " + backup.Name + "?"
                           : "Replace " + _sel.Name + " with " + backup.Name + "? The current save is copied to campfire-backups first.",
            "Restore", () => Busy("Restoring…", () =>
            {
                SaveSystem.RestoreBackupResult r = SaveSystem.RestoreBackup(backup);
                if (r != SaveSystem.RestoreBackupResult.Success)
                    CharScreen.Toast($"Restore failed: {r}");
            }, Done));
    }

    static void Move(SaveFile f)
    {
        // A file not in the cloud goes to Steam; a cloud file goes to Local.
        FileHelpers.FileSource dest = FileSourceHelper.IsNotCloud(f.m_source)
            ? FileHelpers.FileSource.Steam : FileHelpers.FileSource.Local;
        // A file of the same name and kind already at the destination.
        if (_sel.AllFiles.Any(o => o != f && o.m_source == dest && o.Name == f.Name && o.IsChunked == f.IsChunked))
        {
            CharScreen.Toast(f.Name + " already exists there");
            return;
        }
        if (SaveSystem.IsCorrupt(f))
        {
            CharScreen.Toast(f.Name + " is corrupt and can't be moved");
            return;
        }
        Busy("Moving…", () =>
        {
            // The second argument tells MoveSource whether a backup is being moved. The full flag
            // picks the message for a lack of cloud space.
            if (!SaveSystem.MoveSource(f, _backup >= 0, dest, out bool full))
                CharScreen.Toast(full ? "Not enough Steam cloud space" : "Moving " + f.Name + " failed");
        }, Done);
    }

    static void Done()
    {
        // Re-reads the saves after every action, whether it succeeded or not, before repainting.
        SaveSystem.ForceRefreshCache();
        _sel = null;
        _backup = -1;
        Paint();
    }

    static void Busy(string what, Action work, Action after)
    {
        // A request made while another job runs is dropped, not queued, and its after callback
        // never runs.
        if (_busy) return;
        _busy = true;
        CharScreen.Toast(what);
        var bg = new BackgroundWorker();
        bg.DoWork += (_, __) => work();
        // An exception thrown in work arrives here as e.Error. The busy flag is cleared and after
        // still runs, so the list repaints even on failure.
        bg.RunWorkerCompleted += (_, e) =>
        {
            _busy = false;
            if (e.Error != null)
            {
                Log.Warn(e.Error.ToString());
                CharScreen.Toast("That failed: " + e.Error.Message);
            }
            after();
        };
        bg.RunWorkerAsync();
    }

    /// <summary>
    /// Examples: 1023 gives "1023 B", 1536 gives "1.5 KB", and 3145728 gives "3.0 MB".
    /// </summary>
    static string Size(ulong b)
    {
        if (b >= 1024 * 1024) return (b / (1024.0 * 1024.0)).ToString("0.0") + " MB";
        return b >= 1024 ? (b / 1024.0).ToString("0.0") + " KB" : b + " B";
    }
}
