// A stand-in for the Unity engine, written from the scripts' calls in src/: only the members they
// use, no drawing and no sound output, simple gravity and box contacts. The host lays out a scene
// and runs it one frame at a time through Engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public struct Vector2 {
		public float x, y;
		public Vector2 (float x, float y) { this.x = x; this.y = y; }
		public static implicit operator Vector3 (Vector2 v) => new Vector3(v.x, v.y, 0);
	}
	public struct Vector3 {
		public float x, y, z;
		public static readonly Vector3 forward = new Vector3(0, 0, 1);
		public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 operator + (Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator - (Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator * (Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
		/// <summary>
		/// Exact comparison, unlike Unity, whose == treats vectors within about 1e-5 of each other
		/// as equal.
		/// </summary>
		public static bool operator == (Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
		public static bool operator != (Vector3 a, Vector3 b) => !(a == b);
		public override bool Equals (object o) => o is Vector3 v && v == this;
		public override int GetHashCode () => (x, y, z).GetHashCode();
		public static Vector3 Lerp (Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
		public static Vector3 MoveTowards (Vector3 a, Vector3 b, float step) {
			Vector3 d = b - a;
			float length = MathF.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
			return length <= step ? b : a + d * (step / length);
		}
	}
	public struct Quaternion {
		public Vector3 eulerAngles;
	}
	public struct Bounds {
		public Vector3 size;
	}

	public class GameObject {
		public string name, tag = "Untagged";
		public readonly Transform transform;
		internal readonly List<Component> components = new List<Component>();
		public bool activeSelf { get; private set; } = true;
		public GameObject gameObject => this;
		public GameObject (string name) {
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.objects.Add(this);
		}
		public void SetActive (bool value) { activeSelf = value; }
		public T GetComponent<T> () => components.OfType<T>().FirstOrDefault();
		public T AddComponent<T> () where T : Component, new() {
			T component = new T { gameObject = this };
			components.Add(component);
			return component;
		}
	}
	public class Component {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T> () => gameObject.GetComponent<T>();
	}
	public class Transform : Component {
		public Vector3 position, localScale = new Vector3(1, 1, 1);
		public Quaternion rotation;
		readonly List<Transform> children = new List<Transform>();
		/// <summary>
		/// Only records the child; unlike Unity, it neither removes the child from an earlier
		/// parent nor makes the child's position follow the parent.
		/// </summary>
		public void SetParent (Transform parent) { parent.children.Add(this); }
		public Transform Find (string name) => children.FirstOrDefault(child => child.gameObject.name == name);
		/// <summary>
		/// Angles add up without wrapping, unlike Unity, whose eulerAngles read back within 0 to
		/// 360.
		/// </summary>
		public void Rotate (Vector3 eulers) { rotation.eulerAngles += eulers; }
	}
	public class MonoBehaviour : Component {
		internal bool started;
		public void Invoke (string methodName, float time) { Engine.invokes.Add((Time.time + time, this, methodName)); }
		public void CancelInvoke (string methodName) { Engine.invokes.RemoveAll(i => i.script == this && i.method == methodName); }
		public static void print (object message) { Console.WriteLine(message); }
		internal void call (string method, params object[] args) {
			GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
		}
	}
	public class Renderer : Component {
		public Bounds bounds;
		public bool enabled = true;
	}
	public class ParticleSystem : Component {
		Vector3 box;
		public ShapeModule shape => new ShapeModule { system = this };
		public struct ShapeModule {
			internal ParticleSystem system;
			public Vector3 box { get => system.box; set => system.box = value; }
		}
	}
	public class Collider2D : Component {
		public bool isTrigger;
		public Vector2 size = new Vector2(1, 1);
	}
	public class Collision2D {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
	}
	public class Rigidbody2D : Component {
		public Vector2 velocity;
		public bool isKinematic;
	}
	public class AudioClip {
		public string name;
		public AudioClip (string name) { this.name = name; }
	}
	public class AudioSource : Component {
		public bool loop;
		public AudioClip clip;
		public bool isPlaying { get; private set; }
		/// <summary>
		/// isPlaying stays true until Stop, unlike Unity, where it turns false once a non-looping
		/// clip ends.
		/// </summary>
		public void Play () { isPlaying = true; }
		public void Stop () { isPlaying = false; }
	}
	public class Camera : Component {
		public float orthographicSize = 5;
		/// <summary>
		/// Returns the first camera in the scene on any object, active or not, unlike Unity, which
		/// returns the first enabled camera tagged MainCamera.
		/// </summary>
		public static Camera main => Engine.objects.Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);
		public Vector3 ScreenToWorldPoint (Vector3 p) {
			float height = orthographicSize * 2, width = height * Screen.width / Screen.height;
			return transform.position + new Vector3((p.x / Screen.width - 0.5f) * width, (p.y / Screen.height - 0.5f) * height, p.z);
		}
	}
	public static class Screen {
		public static int width, height;
	}
	public static class Input {
		internal static bool down;
		public static Vector3 mousePosition { get; internal set; }
		public static bool GetMouseButtonDown (int button) => button == 0 && down;
	}
	public static class Time {
		public static float deltaTime { get; internal set; }
		internal static float time;
	}
	public static class Random {
		static System.Random generator = new System.Random();
		public static void InitState (int seed) { generator = new System.Random(seed); }
		public static float Range (float min, float max) => min + (max - min) * generator.Next(0x1000001) / 0x1000000;
		public static int Range (int min, int max) => generator.Next(min, max);
	}
	public static class PlayerPrefs {
		internal static readonly Dictionary<string, int> values = new Dictionary<string, int>();
		public static bool HasKey (string key) => values.ContainsKey(key);
		public static int GetInt (string key) => values.GetValueOrDefault(key);
		/// <summary>
		/// Values live only in memory for the run, unlike Unity, which saves them between sessions.
		/// </summary>
		public static void SetInt (string key, int value) { values[key] = value; }
	}

	/// <summary>
	/// The engine's own part: a new scene is a fresh run (no objects, invokes, contacts, game time or
	/// PlayerPrefs); a frame starts new scripts, moves falling bodies, sends contacts, runs Update,
	/// then the invokes that are due.
	/// </summary>
	public static class Engine {
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<(float time, MonoBehaviour script, string method)> invokes = new List<(float, MonoBehaviour, string)>();
		static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

		public static void newScene () {
			objects.Clear();
			invokes.Clear();
			touching.Clear();
			PlayerPrefs.values.Clear();
			Time.time = 0;
		}
		public static void frame (float deltaTime, Vector3? tap = null) {
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			Input.down = tap.HasValue;
			Input.mousePosition = tap ?? Input.mousePosition;
			foreach (MonoBehaviour script in scripts()) start(script);
			physics(deltaTime);
			foreach (MonoBehaviour script in scripts()) {
				if (script.gameObject.activeSelf) {
					start(script);
					script.call("Update");
				}
			}
			Input.down = false;
			(float time, MonoBehaviour script, string method) due;
			while ((due = invokes.Where(i => i.time <= Time.time).OrderBy(i => i.time).FirstOrDefault()).script != null) {
				invokes.Remove(due);
				due.script.call(due.method);
			}
		}
		static List<MonoBehaviour> scripts () => objects.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
		static void start (MonoBehaviour script) {
			if (!script.started) {
				script.started = true;
				script.call("Start");
			}
		}
		static void physics (float deltaTime) {
			List<GameObject> active = objects.Where(o => o.activeSelf).ToList();
			foreach (Rigidbody2D body in active.Select(o => o.GetComponent<Rigidbody2D>()).Where(b => b != null && !b.isKinematic)) {
				body.velocity.y -= 9.81f * deltaTime;
				// Bodies are never pushed apart here, whereas Unity resolves contacts between
				// non-trigger colliders.
				body.transform.position += (Vector3)body.velocity * deltaTime;
			}
			List<Collider2D> colliders = active.Select(o => o.GetComponent<Collider2D>()).Where(c => c != null).ToList();
			HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
			for (int i = 0; i < colliders.Count; i ++) {
				for (int j = i + 1; j < colliders.Count; j ++) {
					Collider2D a = colliders[i], b = colliders[j];
					Vector3 p = a.transform.position, q = b.transform.position;
					if (Math.Abs(p.x - q.x) * 2 < a.size.x + b.size.x && Math.Abs(p.y - q.y) * 2 < a.size.y + b.size.y) now.Add((a, b));
				}
			}
			List<(Collider2D, Collider2D)> entered = now.Except(touching).ToList();
			touching = now;
			foreach ((Collider2D a, Collider2D b) in entered) {
				contact(a, b);
				contact(b, a);
			}
		}
		static void contact (Collider2D self, Collider2D other) {
			foreach (MonoBehaviour script in self.gameObject.components.OfType<MonoBehaviour>().ToList()) {
				// Messages go out even with no Rigidbody2D on either side, unlike Unity, which
				// needs one for contact messages.
				if (self.isTrigger || other.isTrigger) script.call("OnTriggerEnter2D", other);
				else script.call("OnCollisionEnter2D", new Collision2D { gameObject = other.gameObject });
			}
		}
	}
}

namespace UnityEngine.UI {
	public class Text : Component {
		public string text;
	}
}
