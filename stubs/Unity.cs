// Stand-in for Unity; nothing is drawn. Loop is the player loop, input device and renderer.
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine;

public class Object
{
	internal bool dead;
	public static bool operator ==(Object a, Object b) => a is null || a.dead ? b is null || b.dead : ReferenceEquals(a, b);
	public static bool operator !=(Object a, Object b) => !(a == b);
	/// <summary>
	/// Destroy takes effect at once in this stub, children and components included, unlike Unity,
	/// which destroys at the end of the current frame.
	/// </summary>
	public static void Destroy(Object o) { if (o != null) o.Kill(); }
	public static void DontDestroyOnLoad(GameObject o) => o.keep = true;
	internal virtual void Kill() => dead = true;
}

public class GameObject : Object
{
	internal static readonly List<GameObject> Roots = new();
	internal readonly List<Component> parts = new();
	internal bool keep;
	public bool activeSelf { get; private set; } = true;
	public Transform transform { get; }
	/// <summary>
	/// Every GameObject gets a RectTransform here, unlike Unity, where new GameObject(name) has a
	/// plain Transform.
	/// </summary>
	public GameObject(string name) => transform = AddComponent<RectTransform>().Root();
	public void SetActive(bool on) => activeSelf = on;
	public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
	public Component AddComponent(Type t)
	{
		var c = (Component)Activator.CreateInstance(t);
		(c.gameObject = this).parts.Add(c);
		(c as MonoBehaviour)?.Call("Awake");
		return c;
	}
	internal override void Kill()
	{
		foreach (Transform c in transform) c.gameObject.Kill();
		transform.SetParent(null);
		Roots.Remove(this);
		parts.ForEach(c => c.Kill());
		base.Kill();
	}
}

public class Component : Object
{
	public GameObject gameObject { get; internal set; }
	public Transform transform => gameObject.transform;
	internal override void Kill() { (this as MonoBehaviour)?.Call("OnDestroy"); base.Kill(); }
}

public class Transform : Component, IEnumerable
{
	internal readonly List<Transform> children = new();
	Transform _parent;
	public Vector3 position, localEulerAngles, forward = new(0, 0, 1), right = new(1, 0, 0); // nothing turns
	public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
	internal Transform Root() { GameObject.Roots.Add(gameObject); return this; }
	/// <summary>
	/// worldPositionStays is ignored here. Unity uses it to keep the world position when
	/// reparenting.
	/// </summary>
	public void SetParent(Transform p, bool worldPositionStays = true)
	{
		if (_parent == null) GameObject.Roots.Remove(gameObject); else _parent.children.Remove(this);
		if ((_parent = p) == null) Root(); else p.children.Add(this);
	}
}

public class RectTransform : Transform { public Vector2 anchorMin, anchorMax, pivot, anchoredPosition, sizeDelta; }
public class MonoBehaviour : Component
{
	internal void Call(string m) => GetType().GetMethod(m, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
}
public class Canvas : Component;
public class Texture2D(int width, int height) : Object;
public class Sprite : Object { public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new(); }
public record struct Rect(float x, float y, float width, float height);
public record struct Vector2(float x, float y);
public record struct Vector3(float x, float y, float z)
{
	public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
	public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1;
	public static Vector3 operator *(Vector3 a, float k) => new(a.x * k, a.y * k, a.z * k);
}
public record struct Color(float r, float g, float b, float a = 1);
public enum KeyCode { R, LeftControl, RightControl }

public static class Input
{
	internal static readonly HashSet<KeyCode> held = new();
	public static bool GetKey(KeyCode k) => held.Contains(k);
	/// <summary>
	/// Returns true for any held key, as GetKey does. Unity reports GetKeyDown only in the frame
	/// the key went down.
	/// </summary>
	public static bool GetKeyDown(KeyCode k) => held.Contains(k);
}

/// <summary>
/// Advances a fixed 1/60 each stub frame, unlike Unity, which follows real time.
/// </summary>
public static class Time { public static float unscaledTime { get; internal set; } }

public static class Application
{
	public static string persistentDataPath { get; set; }
	public static void OpenURL(string url) => Console.WriteLine("open " + url);
}

public class AsyncOperation
{
	public float progress { get; internal set; }
	public bool isDone => progress >= 1;
	public Action<AsyncOperation> completed = _ => { };
}

public static class Loop
{
	sealed class MainThread : SynchronizationContext // background completions run here, as in Unity
	{
		internal readonly BlockingCollection<Action> queue = new();
		internal int pending;
		public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));
		public override void OperationStarted() => Interlocked.Increment(ref pending);
		public override void OperationCompleted() => Interlocked.Decrement(ref pending);
	}
	static readonly MainThread main = new();

	public static void Step(Action input = null)
	{
		SynchronizationContext.SetSynchronizationContext(main);
		input?.Invoke();
		for (Frame(); main.pending > 0 || main.queue.Count > 0;)
			if (main.queue.TryTake(out var next, 9)) { next(); Frame(); }
	}

	static void Frame()
	{
		foreach (var m in All<MonoBehaviour>().Where(m => !m.dead))
			try { m.Call("Update"); } catch (Exception e) { Console.Error.WriteLine(e.InnerException); }
		Time.unscaledTime += 1 / 60f;
		Input.held.Clear();
		foreach (var op in SceneManager.loading.ToList()) // eight frames, then all but the kept objects go
			if ((op.progress += 0.125f) >= 1)
			{
				SceneManager.loading.Remove(op);
				GameObject.Roots.Where(g => !g.keep).ToList().ForEach(Object.Destroy);
				op.completed(op);
			}
	}

	static List<T> All<T>() => GameObject.Roots.SelectMany(Walk<T>).ToList(); // in drawing order
	static IEnumerable<T> Walk<T>(GameObject g) => g.activeSelf ? g.parts.OfType<T>().Concat(g.transform.children.SelectMany(c => Walk<T>(c.gameObject))) : [];
	static TMP_Text Label(Button b) => Walk<TMP_Text>(b.gameObject).First();

	public static List<string> Screen()
	{
		var labels = All<Button>().Select(Label).ToHashSet();
		return All<Component>().Select(c => c switch
		{
			Button b => "[" + Label(b).text + "]" + (b.interactable ? "" : " (off)"),
			TMP_InputField f => "<" + f.text + ">",
			TextMeshPro w => $"{w.text} @ {w.transform.position.x:0.0},{w.transform.position.z:0.0}",
			TMP_Text t when !labels.Contains(t) => t.text,
			_ => "",
		}).Where(l => l != "").ToList();
	}

	public static bool Click(string label)
	{
		var n = label.Split(" #");
		var hits = All<Button>().Where(b => b.interactable && Label(b).text == n[0]).ToList();
		var hit = n.Length > 1 ? hits.ElementAtOrDefault(int.Parse(n[1]) - 1) : hits.LastOrDefault();
		hit?.onClick.calls();
		return hit is not null;
	}

	public static void Type(string text) => All<TMP_InputField>().Last().text = text;
	public static void Press(params KeyCode[] keys) => Input.held.UnionWith(keys);
}
