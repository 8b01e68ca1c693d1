// Stand-in for the Unity engine (no registry serves a runnable one): only the members that the game's
// script and the example host use. Boxes are an object's position ± localScale/2, rotation is a yaw only,
// and what a player would see or hear is printed, one line each.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Object {
		public virtual string name { get; set; }
		public static Object Instantiate (Object original) {
			var prefab = (GameObject)original;
			Console.WriteLine("create " + prefab.name + "(Clone)");
			// Only the name with "(Clone)" and the tag are carried over, onto a new empty object;
			// Unity's Instantiate copies every component and child.
			return new GameObject(prefab.name + "(Clone)") { tag = prefab.tag };
		}
		public static void Destroy (Object obj) {
			Console.WriteLine("destroy " + obj.name);
			// The object leaves the scene at once, whereas Unity destroys it only after the
			// current update.
			GameObject.scene.Remove((GameObject)obj);
		}
	}

	public class GameObject : Object {
		// The loaded scene; the host empties it on a level load.
		public static List<GameObject> scene = new List<GameObject>();
		public string tag = "Untagged";
		public int layer;
		public bool activeSelf = true;
		public List<Component> components = new List<Component>();
		public Transform transform;
		public GameObject (string name) {
			this.name = name;
			transform = AddComponent<Transform>();
			scene.Add(this);
		}
		public void SetActive (bool value) {
			if (value != activeSelf) Console.WriteLine((value ? "show " : "hide ") + name);
			activeSelf = value;
		}
		public T AddComponent<T> () where T : Component, new() {
			var component = new T { gameObject = this };
			components.Add(component);
			return component;
		}
		public T GetComponent<T> () where T : Component => components.OfType<T>().FirstOrDefault();
		public Animation animation => GetComponent<Animation>();
		public static GameObject Find (string name) => scene.FirstOrDefault(g => g.activeSelf && g.name == name);
		public static GameObject FindWithTag (string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
		public static GameObject[] FindGameObjectsWithTag (string tag) => scene.Where(g => g.activeSelf && g.tag == tag).ToArray();
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public string tag => gameObject.tag;
		public T GetComponent<T> () where T : Component => gameObject.GetComponent<T>();
		public Animation animation => GetComponent<Animation>();
		public AudioSource audio => GetComponent<AudioSource>();
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		// Running coroutines with the time each resumes at; the host drops them on a level load.
		public static List<(IEnumerator routine, float due)> routines = new List<(IEnumerator, float)>();
		public void StartCoroutine (IEnumerator routine) { Resume(routine); }
		static void Resume (IEnumerator routine) {
			// Each yield must be a WaitForSeconds or the cast throws; Unity also accepts null and
			// other yield instructions, and returns a Coroutine.
			if (routine.MoveNext()) routines.Add((routine, Time.time + ((WaitForSeconds)routine.Current).seconds));
		}
		// Called by the host each frame: resumes every coroutine that is due.
		public static void RunDue () {
			foreach (var entry in routines.ToArray())
				if (Time.time >= entry.due && routines.Remove(entry)) Resume(entry.routine);
		}
	}

	public class WaitForSeconds {
		public float seconds;
		public WaitForSeconds (float seconds) { this.seconds = seconds; }
	}

	public class Transform : Component {
		public Vector3 position, localScale = new Vector3(1, 1, 1);
		public Quaternion rotation = Quaternion.identity;
		public Transform parent;
		public Vector3 forward {
			set { double half = Math.Atan2(value.x, value.z) / 2; rotation = new Quaternion { y = (float)Math.Sin(half), w = (float)Math.Cos(half) }; }
		}
		public Vector3 localEulerAngles => new Vector3(0, (float)((Math.Atan2(rotation.y, rotation.w) * 360 / Math.PI + 360) % 360), 0);
	}

	// A turn about the vertical axis: y = sin(yaw/2), w = cos(yaw/2).
	public struct Quaternion {
		public float y, w;
		public static Quaternion identity => new Quaternion { w = 1 };
		public static Quaternion Lerp (Quaternion a, Quaternion b, float t) {
			if (a.y * b.y + a.w * b.w < 0) { b.y = -b.y; b.w = -b.w; }
			float y = a.y + (b.y - a.y) * t, w = a.w + (b.w - a.w) * t, length = (float)Math.Sqrt(y * y + w * w);
			return new Quaternion { y = y / length, w = w / length };
		}
	}

	public struct Vector2 {
		public float x, y;
		public Vector2 (float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new Vector3();
		public float this[int i] => i == 0 ? x : i == 1 ? y : z;
		public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
		public Vector3 normalized => this / magnitude;
		public static Vector3 operator + (Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator - (Vector3 a, Vector3 b) => a + -b;
		public static Vector3 operator - (Vector3 a) => a * -1;
		public static Vector3 operator * (Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
		public static Vector3 operator / (Vector3 a, float f) => a * (1 / f);
	}

	public static class Random {
		static System.Random generator = new System.Random();
		public static int Range (int min, int max) => generator.Next(min, max);
	}

	public class Collider : Component {
		public bool isTrigger;
		public static List<Collider> active => GameObject.scene.Where(g => g.activeSelf).SelectMany(g => g.components.OfType<Collider>()).ToList();
		// Whether origin + direction * t lies in the box for some t from 0 to distance.
		public bool Meets (Vector3 origin, Vector3 direction, float distance) {
			Vector3 centre = transform.position, half = transform.localScale / 2;
			float near = 0, far = distance;
			for (int i = 0; i < 3; i++) {
				float low = centre[i] - half[i] - origin[i], high = centre[i] + half[i] - origin[i];
				if (direction[i] == 0) {
					if (low > 0 || high < 0) return false;
					continue;
				}
				near = Math.Max(near, Math.Min(low / direction[i], high / direction[i]));
				far = Math.Min(far, Math.Max(low / direction[i], high / direction[i]));
			}
			return near <= far;
		}
	}

	public class CharacterController : Collider {
		public bool isGrounded;
		public Vector3 velocity;
		/// <summary>
		/// Only a downward crossing of a box top stops the mover, and sides never block it, unlike
		/// Unity's CharacterController, which collides and slides in every direction;
		/// OnTriggerEnter goes only to the mover's behaviours.
		/// </summary>
		public void Move (Vector3 motion) {
			Vector3 from = transform.position, to = from + motion;
			var boxes = active;
			isGrounded = false;
			foreach (var box in boxes) {
				Vector3 centre = box.transform.position, half = box.transform.localScale / 2;
				float top = centre.y + half.y;
				if (box == this || box.isTrigger || from.y < top || to.y > top) continue;
				if (Math.Abs(to.x - centre.x) > half.x || Math.Abs(to.z - centre.z) > half.z) continue;
				to.y = top;
				isGrounded = true;
			}
			transform.position = to;
			velocity = (to - from) / Time.deltaTime;
			foreach (var box in boxes) {
				if (!box.isTrigger || !box.Meets(from, to - from, 1) || box.Meets(from, Vector3.zero, 0)) continue;
				foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>())
					behaviour.GetType().GetMethod("OnTriggerEnter")?.Invoke(behaviour, new object[] { box });
			}
		}
	}

	public static class Physics {
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		public static bool Raycast (Ray ray, out RaycastHit hitInfo, float distance, int layerMask) {
			// This returns the first matching collider in scene order, not the nearest hit as
			// Unity does.
			var box = Collider.active.FirstOrDefault(c => (1 << c.gameObject.layer & layerMask) != 0 && c.Meets(ray.origin, ray.direction, distance));
			hitInfo = new RaycastHit { transform = box?.transform };
			return box != null;
		}
	}

	public struct Ray {
		public Vector3 origin, direction;
		public Ray (Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
	}

	public struct RaycastHit {
		public Transform transform;
	}

	// A flat GUI camera looking along +z, one unit a pixel.
	public class Camera : Behaviour {
		public Ray ScreenPointToRay (Vector3 position) => new Ray(transform.position + new Vector3(position.x, position.y, 0), new Vector3(0, 0, 1));
	}

	public class Animation : Behaviour {
		string clip;
		public void CrossFade (string animation, float fadeLength) {
			if (clip != animation) Console.WriteLine(name + " animation " + animation);
			clip = animation;
		}
	}

	public class AudioClip : Object { }

	public class AudioSource : Behaviour {
		public void PlayOneShot (AudioClip clip) => Console.WriteLine("sound " + clip.name);
	}

	public class Renderer : Component {
		public Material material = new Material();
	}

	public class Material : Object {
		public Vector2 mainTextureOffset;
	}

	public class TextMesh : Component {
		public string text;
	}

	public static class Input {
		public static int touchCount;
		public static Vector3 mousePosition;
		public static KeyCode keyHeld;
		public static bool GetKey (KeyCode key) => key == keyHeld;
	}

	public enum KeyCode { None, Escape }

	public static class Time {
		public const float deltaTime = 0.02f;
		public static float time;
	}

	public static class PlayerPrefs {
		static Dictionary<string, int> ints = new Dictionary<string, int>();
		public static int GetInt (string key, int defaultValue) => ints.TryGetValue(key, out int value) ? value : defaultValue;
		public static void SetInt (string key, int value) { ints[key] = value; }
		/// <summary>
		/// Save does nothing here, and values last only while the process runs, unlike Unity, which
		/// writes them to storage.
		/// </summary>
		public static void Save () { }
	}

	public static class Resources {
		// The stage and effect prefabs are art that this repository does not hold: a blank placeholder,
		// named after the path's last part and not itself in the scene.
		public static Object Load (string path, Type systemTypeInstance) {
			var prefab = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
			GameObject.scene.Remove(prefab);
			return prefab;
		}
	}

	public enum RuntimePlatform { Android }

	public static class Application {
		public static RuntimePlatform platform = RuntimePlatform.Android;
		// The level asked for, which the host loads after the frame.
		public static string levelToLoad;
		public static void LoadLevel (string name) {
			Console.WriteLine("load level " + name);
			levelToLoad = name;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class RequireComponent : Attribute {
		public RequireComponent (Type requiredComponent) { }
	}

	// Unity's bridge to Android's Java classes: prints each call.
	public class AndroidJavaObject {
		string className;
		public AndroidJavaObject (string className) { this.className = className; }
		public void Call (string methodName, params object[] args) => Console.WriteLine("android " + className + "." + methodName);
	}

	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass (string className) : base(className) { }
		/// <summary>
		/// This always returns the type's default, unlike Unity, which reads the Java static field.
		/// </summary>
		public T GetStatic<T> (string fieldName) => default;
	}
}
