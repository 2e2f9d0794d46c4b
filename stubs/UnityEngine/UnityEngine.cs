// Stand-in for the Unity engine (a host, not rebuilt): only the members that this project calls,
// a plain player loop (Engine.Frame) and a text screen in place of the renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine {
	/// <summary>
	/// A text-only imitation of the engine. GameObjects register in Engine.Objects, and behaviours
	/// get Awake in AddComponent, then Start, Update, coroutines and OnGUI from Engine.Frame. Each
	/// frame returns the shown components and the GUI calls as lines of text.
	/// </summary>
	public class Object {
		public string name;
		/// <summary>
		/// Also finds components on inactive objects, which Unity skips by default.
		/// </summary>
		public static Object FindObjectOfType(Type type) {
			foreach (GameObject o in Engine.Objects) {
				foreach (Component c in o.Components) {
					if (type.IsInstanceOfType(c)) return c;
				}
			}
			return null;
		}
		// Textures are left to the garbage collector.
		public static void Destroy(Object o) {
		}
	}

	public class Component : Object {
		public GameObject gameObject;
		// What the screen shows of this component, or null.
		internal virtual string Shown() { return null; }
	}

	public class MonoBehaviour : Component {
		public void StartCoroutine(IEnumerator routine) {
			// Runs to the first yield at once, as Unity does, but then resumes every frame
			// whatever was yielded, so a WaitForSeconds does not wait here.
			if (routine.MoveNext()) Engine.Routines.Add(routine);
		}
		public static void print(object message) { Debug.Log(message); }
	}

	public class GameObject : Object {
		internal List<Component> Components = new List<Component>();
		internal bool Active = true;
		public GameObject(string name) {
			this.name = name;
			Engine.Objects.Add(this);
		}
		public T AddComponent<T>() where T : Component, new() {
			T c = new T();
			c.gameObject = this;
			Components.Add(c);
			if (c is MonoBehaviour) {
				Engine.Send(c, "Awake");
				Engine.Fresh.Add(c as MonoBehaviour);
			}
			return c;
		}
		public T GetComponent<T>() where T : Component {
			foreach (Component c in Components) {
				if (c is T) return (T)c;
			}
			return null;
		}
		/// <summary>
		/// Only hides the object's lines on screen; its behaviours still get Update and OnGUI,
		/// which Unity stops for inactive objects.
		/// </summary>
		public void SetActive(bool value) { Active = value; }
	}

	public class Material {
		public Texture mainTexture;
		public Color color;
	}
	public class Renderer : Component {
		public Material material = new Material();
		internal override string Shown() { return material.mainTexture==null ? null : material.mainTexture.name; }
	}
	public class GUITexture : Component {
		public Texture texture;
		public Rect pixelInset;
		internal override string Shown() { return texture==null ? null : texture.name; }
	}
	public class GUIText : Component {
		public string text;
		public Material material = new Material();
		internal override string Shown() { return text; }
	}

	public class Texture : Object {
		public int width, height;
	}
	public class Texture2D : Texture {
		public Texture2D(int width, int height) {
			this.width = width;
			this.height = height;
		}
		public void Compress(bool highQuality) {
		}
		// Reads the size from a png's IHDR chunk (big-endian at bytes 16 and 20).
		public bool LoadImage(byte[] data) {
			// Only png headers pass, and no pixels are kept, whereas Unity's LoadImage also
			// decodes jpg.
			if (data.Length < 24 || data[1]!='P') return false;
			width = data[18] << 8 | data[19];
			height = data[22] << 8 | data[23];
			return true;
		}
	}
	public class TextAsset : Object {
		public byte[] bytes;
	}
	public class AudioClip : Object {
	}
	public class AudioSource : Component {
		public AudioClip clip;
		bool _IsPlaying;
		public void Play() { _IsPlaying = clip!=null; }
		public void Stop() { _IsPlaying = false; }
		internal override string Shown() { return _IsPlaying ? "playing " + clip.name : null; }
	}
	// Loads at once; only file urls are used.
	public class WWW {
		string _Path;
		public WWW(string url) { _Path = new Uri(url).LocalPath; }
		public AudioClip GetAudioClip(bool threeD) {
			AudioClip clip = new AudioClip();
			clip.name = Path.GetFileName(_Path);
			return clip;
		}
	}

	public static class Resources {
		public static Object Load(string path) {
			string file = Path.Combine(Application.dataPath, "Resources", path + ".bytes");
			if (!File.Exists(file)) return null;
			TextAsset asset = new TextAsset();
			asset.name = path;
			asset.bytes = File.ReadAllBytes(file);
			return asset;
		}
		public static void UnloadAsset(Object o) {
		}
		public static void UnloadUnusedAssets() {
		}
	}

	public static class Screen {
		public static int width = 640, height = 960;
	}
	public static class Application {
		public static string dataPath = AppContext.BaseDirectory;
		public static string temporaryCachePath = Path.Combine(Path.GetTempPath(), "unity-stand-in", "cache");
		public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-stand-in", "data");
		public static void Quit() { Environment.Exit(0); }
	}
	public static class Time {
		public static float time;
	}
	public static class Debug {
		public static void Log(object message) { Console.Error.WriteLine(message); }
	}
	public static class Handheld {
		public static void Vibrate() { Engine.Drawn.Add("(device vibrates)"); }
	}

	public struct Rect {
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) {
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}
	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b) : this(r, g, b, 1f) {
		}
		public Color(float r, float g, float b, float a) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	// Immediate GUI: each call is a line of the screen; a click is Engine.Click's text.
	public static class GUI {
		public static Color backgroundColor;
		public static void Label(Rect r, string text) { Engine.Drawn.Add(text); }
		public static void Box(Rect r, string text) { Engine.Drawn.Add("|" + text + "|"); }
		public static void DrawTexture(Rect r, Texture t) {
			if (t!=null) Engine.Drawn.Add("<" + t.name + ">");
		}
		public static bool Button(Rect r, string text) {
			Engine.Drawn.Add("[" + text + "]");
			if (Engine.Input!=text) return false;
			Engine.Input = null;
			return true;
		}
		// Input "old=new" edits the field that shows "old".
		public static string TextField(Rect r, string text) {
			Engine.Drawn.Add("{" + text + "}");
			if (Engine.Input==null || !Engine.Input.StartsWith(text + "=")) return text;
			string value = Engine.Input.Substring(text.Length + 1);
			Engine.Input = null;
			return value;
		}
	}

	// The Android host: startActivity prints the intent and keeps it in Engine.Intent.
	public class AndroidJavaObject : IDisposable {
		string _Text;
		public AndroidJavaObject(string className) { _Text = className; }
		public T Call<T>(string method, params object[] args) {
			Call(method, args);
			return (T)(typeof(T)==typeof(string) ? "host.app" : (object)this);
		}
		public void Call(string method, params object[] args) {
			if (method!="startActivity") {
				_Text += " " + method + "(" + string.Join(", ", args) + ")";
				return;
			}
			Engine.Intent = args[0].ToString();
			Console.WriteLine("startActivity: " + Engine.Intent);
		}
		public override string ToString() { return _Text; }
		public void Dispose() {
		}
	}
	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass(string className) : base(className) {
		}
		public T GetStatic<T>(string field) { return (T)(object)new AndroidJavaObject(field); }
	}

	// The player loop: Start on new behaviours, Update, coroutines, OnGUI; 1/30 s a frame.
	public static class Engine {
		internal static List<GameObject> Objects = new List<GameObject>();
		internal static List<MonoBehaviour> Fresh = new List<MonoBehaviour>();
		internal static List<IEnumerator> Routines = new List<IEnumerator>();
		internal static List<string> Drawn = new List<string>();
		static List<MonoBehaviour> _Behaviours = new List<MonoBehaviour>();
		internal static string Input;
		public static string Intent;

		public static void Click(string input) { Input = input; }

		public static string Frame() {
			// Coroutines started in this frame go on from the next one.
			IEnumerator[] routines = Routines.ToArray();
			while (Fresh.Count > 0) {
				MonoBehaviour b = Fresh[0];
				Fresh.RemoveAt(0);
				_Behaviours.Add(b);
				Send(b, "Start");
			}
			foreach (MonoBehaviour b in _Behaviours.ToArray()) Send(b, "Update");
			foreach (IEnumerator r in routines) {
				try {
					if (!r.MoveNext()) Routines.Remove(r);
				}
				catch (Exception e) {
					Routines.Remove(r);
					Debug.Log(e);
				}
			}
			// OnGUI runs once a frame here, whereas Unity calls it for each GUI event, at least
			// for layout and repaint.
			foreach (MonoBehaviour b in _Behaviours.ToArray()) Send(b, "OnGUI");
			Time.time += 1f / 30;
			Input = null;
			List<string> lines = new List<string>();
			foreach (GameObject o in Objects) {
				foreach (Component c in o.Components) {
					string s = c.Shown();
					if (o.Active && s!=null) lines.Add(o.name + ": " + s);
				}
			}
			lines.AddRange(Drawn);
			Drawn.Clear();
			return string.Join("\n", lines);
		}

		// Calls a script's message; an exception is logged and the loop goes on.
		internal static void Send(Component c, string message) {
			MethodInfo m = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			try {
				if (m!=null) m.Invoke(c, null);
			}
			catch (TargetInvocationException e) {
				Debug.Log(e.InnerException);
			}
		}
	}
}
