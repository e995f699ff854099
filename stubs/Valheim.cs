// Stand-in for Valheim: the main menu as plain panels, and saves as files in the data folder.
// VALHEIM_CLOUD_BYTES sets the Steam cloud's size (0: no cloud storage).
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static FileHelpers;

public class FejdStartup : MonoBehaviour
{
	public static FejdStartup instance;
	public GameObject m_menuTitle, m_selectCharacterPanel, m_newCharacterPanel, m_startGamePanel;
	public TMP_InputField m_newCharacterName;
	public Transform m_camera = new GameObject("camera").transform, m_characterSpot = new GameObject("spot").transform;
	public float m_previewDistance = 4;
	TMP_Text m_message;
	PlayerProfile m_profile;

	void Awake()
	{
		instance = this;
		SaveSystem.ForceRefreshCache();
		m_characterSpot.position = new(0, 0, 5);
		m_menuTitle = Label(transform, "VALHEIM").gameObject;
		m_selectCharacterPanel = Panel(("Start", OnCharacterStart), ("New", OnNewCharacter));
		m_newCharacterName = Field(m_newCharacterPanel = Panel(("Create", OnNewCharacterDone)));
		m_startGamePanel = Panel(("Start world", LoadWorld));
		m_message = Label(transform, "");
		ShowCharacterSelection();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ShowCharacterSelection()
	{
		m_profile = SaveSystem.GetAllPlayerProfiles().FirstOrDefault();
		Show(m_selectCharacterPanel);
	}

	public void SelectProfile(string filename) => m_profile = SaveSystem.GetAllPlayerProfiles().First(p => p.GetFilename() == filename);
	public void OnCharacterStart() => Show(m_profile == null ? m_selectCharacterPanel : m_startGamePanel);
	public void OnNewCharacter() => Show(m_newCharacterPanel);
	public void OnNewCharacterCancel() => ShowCharacterSelection();

	public void OnNewCharacterDone()
	{
		string name = m_newCharacterName.text, file = SaveSystem.Dir("Characters", FileSource.Local) + "/" + name.ToLower() + ".fch";
		m_message.text = "That name can't be used";
		if (name.Length < 3 || !name.All(char.IsLetter) || File.Exists(file)) return;
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllText(file, name);
		m_message.text = m_newCharacterName.text = "";
		SaveSystem.ForceRefreshCache();
		ShowCharacterSelection();
	}

	public GameObject MakePreview(PlayerProfile profile, Vector3 at)
	{
		// A preview here is only a TextMeshPro label holding the name, placed at the given point.
		// Valheim shows a character model instead.
		var name = Label(null, profile.GetName(), typeof(TextMeshPro));
		name.transform.position = at;
		return name.gameObject;
	}

	void LoadWorld()
	{
		string who = m_profile.GetName();
		SceneManager.LoadSceneAsync("main").completed += _ => Label(null, "In the world as " + who);
	}

	void Show(GameObject panel)
	{
		foreach (var p in new[] { m_selectCharacterPanel, m_newCharacterPanel, m_startGamePanel }) p.SetActive(p == panel);
	}

	GameObject Panel(params (string label, Action onClick)[] buttons)
	{
		var panel = Label(transform, "").gameObject;
		panel.SetActive(false);
		foreach (var b in buttons) Label(panel.transform, b.label).gameObject.AddComponent<Button>().onClick.AddListener(b.onClick);
		return panel;
	}

	static TMP_InputField Field(GameObject panel) => Label(panel.transform, "").gameObject.AddComponent<TMP_InputField>();

	static TMP_Text Label(Transform parent, string text, Type kind = null)
	{
		var label = (TMP_Text)new GameObject(text).AddComponent(kind ?? typeof(TextMeshProUGUI));
		label.transform.SetParent(parent);
		label.text = text;
		return label;
	}
}

public record PlayerProfile(string filename, string name)
{
	public string GetFilename() => filename;
	public string GetName() => name;
}

public enum SaveDataType { World, Character }

public static class FileHelpers
{
	public enum FileSource { Local, Steam }
	public static bool CloudStorageSupportedAndEnabled => GetTotalCloudCapacity() > 0;
	public static ulong GetTotalCloudCapacity() => ulong.TryParse(Environment.GetEnvironmentVariable("VALHEIM_CLOUD_BYTES"), out var c) ? c : 100 << 20;
	public static ulong GetTotalCloudUsage() => SaveSystem.Sum(Enum.GetValues<SaveDataType>().SelectMany(SaveSystem.GetSavesByType)
		.SelectMany(s => s.AllFiles).Where(f => FileSourceHelper.IsCloud(f.m_source)));
}

public static class FileSourceHelper
{
	public static bool IsCloud(FileSource source) => source == FileSource.Steam;
	public static bool IsNotCloud(FileSource source) => !IsCloud(source);
}

public record SaveFile(FileSource m_source, string[] AllPaths)
{
	public string Name => Path.GetFileNameWithoutExtension(AllPaths[0]);
	public ulong Size => (ulong)AllPaths.Sum(p => new FileInfo(p).Length);
	public DateTime LastModified => AllPaths.Max(File.GetLastWriteTime);
	public bool IsChunked => false;
	public string ChunkedDirectory => null;
}

// The newest primary file, if any; the rest are backups and the same name elsewhere.
public record SaveWithBackups(string Name, SaveFile PrimaryFile, SaveFile[] BackupFiles)
{
	public bool IsDeleted => PrimaryFile == null;
	public IEnumerable<SaveFile> AllFiles => BackupFiles.Append(PrimaryFile).OfType<SaveFile>();
	public ulong SizeWithBackups => SaveSystem.Sum(AllFiles);
}

public static class SaveSystem
{
	public enum RestoreBackupResult { Success, Failed }
	static Dictionary<SaveDataType, SaveWithBackups[]> s_cache;

	internal static ulong Sum(IEnumerable<SaveFile> files) => files.Aggregate(0UL, (sum, f) => sum + f.Size);
	internal static string Dir(string kind, FileSource source) => Path.Combine(Application.persistentDataPath, FileSourceHelper.IsCloud(source) ? "cloud" : "", kind);
	public static void ForceRefreshCache() => s_cache = Enum.GetValues<SaveDataType>().ToDictionary(t => t, Scan);
	public static IEnumerable<SaveWithBackups> GetSavesByType(SaveDataType type) => s_cache[type];
	public static bool IsCorrupt(SaveFile file) => file.AllPaths.Any(p => new FileInfo(p).Length == 0);
	public static List<PlayerProfile> GetAllPlayerProfiles() => GetSavesByType(SaveDataType.Character).Where(s => !s.IsDeleted && !IsCorrupt(s.PrimaryFile))
		.Select(s => new PlayerProfile(s.Name, File.ReadAllText(s.PrimaryFile.AllPaths[0]))).ToList();

	static SaveWithBackups[] Scan(SaveDataType type) => new[] { FileSource.Local, FileSource.Steam }
		.SelectMany(s => Directory.Exists(Dir(type + "s", s)) ? Directory.GetFiles(Dir(type + "s", s)).Order()
			.GroupBy(p => Path.ChangeExtension(p, null)).Select(g => new SaveFile(s, g.ToArray())) : [])
		.GroupBy(f => f.Name.Split("_backup_")[0]).Select(g =>
		{
			var primary = g.Where(f => f.Name == g.Key).MaxBy(f => f.LastModified);
			return new SaveWithBackups(g.Key, primary, g.Where(f => f != primary).ToArray());
		}).ToArray();

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void Delete(SaveFile file) => Array.ForEach(file.AllPaths, File.Delete);

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static RestoreBackupResult RestoreBackup(SaveFile backup)
	{
		foreach (var p in backup.AllPaths) File.Copy(p, Path.Combine(Path.GetDirectoryName(p), backup.Name.Split("_backup_")[0] + Path.GetExtension(p)), true);
		return RestoreBackupResult.Success;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static bool MoveSource(SaveFile file, bool isBackup, FileSource destination, out bool cloudQuotaExceeded)
	{
		cloudQuotaExceeded = FileSourceHelper.IsCloud(destination) && GetTotalCloudUsage() + file.Size > GetTotalCloudCapacity();
		foreach (var p in cloudQuotaExceeded ? [] : file.AllPaths)
			File.Move(p, Directory.CreateDirectory(Dir(Path.GetFileName(Path.GetDirectoryName(p)), destination)).FullName + "/" + Path.GetFileName(p));
		return !cloudQuotaExceeded;
	}
}
