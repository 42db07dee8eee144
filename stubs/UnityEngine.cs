// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement): only the
// members the game's scripts call, and a plain frame loop in place of the Unity player. Nothing is
// drawn and nothing is heard: a sound that plays is printed. Beside Unity's own members, the host
// gets Engine.frame, Engine.run, Input.hold/release, Application.quitCalled and SceneManager.builders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine {

    /// <summary>
    /// The frame loop: Start before the first Update, Update on enabled behaviours of active objects,
    /// then the coroutines that are due, then scene loading. Exceptions are printed and the loop goes on.
    /// </summary>
    public static class Engine {
        public static void frame () {
            Time.frames++;
            MonoBehaviour.all.RemoveAll (b => b.gameObject.destroyed);
            foreach (MonoBehaviour b in live ()) if (!b.started) { b.started = true; b.call ("Start"); }
            foreach (MonoBehaviour b in live ()) b.call ("Update");
            foreach (Coroutine c in Coroutine.all.ToArray ()) if (!c.done && Time.now >= c.resumeAt - 1e-9) c.step ();
            Coroutine.all.RemoveAll (c => c.done || c.owner.gameObject.destroyed);
            SceneManagement.SceneManager.advance ();
            Input.up.Clear ();
        }

        static MonoBehaviour[] live () {
            return MonoBehaviour.all.Where (b => b.enabled && !b.gameObject.destroyed && b.gameObject.activeInHierarchy).ToArray ();
        }

        /// <summary>Runs a call as the engine runs a button's OnClick: an exception is printed, not thrown.</summary>
        public static void run (Action action) {
            try { action (); } catch (Exception e) { log (e); }
        }

        internal static void log (Exception e) {
            Console.WriteLine (e is TargetInvocationException ? e.InnerException : e);
        }
    }

    public class Object {
        public string name;
        internal bool destroyed;

        public static GameObject Instantiate (GameObject original) {
            GameObject copy = original.copy (null);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static GameObject Instantiate (GameObject original, Vector3 position, Quaternion rotation) {
            GameObject copy = Instantiate (original);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        /// <summary>
        /// This stub marks the object destroyed at once (a GameObject also leaves its parent at
        /// once) and the reference stays non-null, unlike Unity, which destroys at the end of the
        /// frame and makes the reference compare equal to null.
        /// </summary>
        public static void Destroy (Object obj) {
            obj.destroy ();
        }

        internal virtual void destroy () {
            destroyed = true;
        }
    }

    public class GameObject : Object {
        internal List<Component> components = new List<Component> ();
        bool active = true;

        public GameObject () : this ("New Game Object") {}

        public GameObject (string name, params Type[] types) {
            this.name = name;
            attach (types.Contains (typeof (RectTransform)) ? new RectTransform () : new Transform ());
            Transform.roots.Add (transform);
            foreach (Type type in types) if (type != typeof (RectTransform)) AddComponent (type);
        }

        public Transform transform { get { return (Transform)components [0]; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive (bool value) {
            // Only sets the flag; Unity also calls OnEnable or OnDisable on the object's scripts,
            // which this stub never calls.
            active = value;
        }

        public T AddComponent<T> () where T : Component {
            return (T)AddComponent (typeof (T));
        }

        public Component AddComponent (Type type) {
            Component c = attach ((Component)Activator.CreateInstance (type));
            // Awake runs here even on an inactive object, whereas Unity delays Awake until the
            // object is first active.
            if (c is MonoBehaviour) ((MonoBehaviour)c).call ("Awake");
            return c;
        }

        Component attach (Component c) {
            c.gameObject = this;
            components.Add (c);
            if (c is MonoBehaviour) {
                ((MonoBehaviour)c).started = false;
                MonoBehaviour.all.Add ((MonoBehaviour)c);
            }
            return c;
        }

        public T GetComponent<T> () {
            return components.OfType<T> ().FirstOrDefault ();
        }

        public T[] GetComponents<T> () {
            return components.OfType<T> ().ToArray ();
        }

        /// <summary>Clones the object, its components and its children, as Instantiate does.</summary>
        internal GameObject copy (Transform parent) {
            GameObject o = (GameObject)MemberwiseClone ();
            o.components = new List<Component> ();
            // Components are shallow copies: a field pointing at an object inside the original
            // hierarchy still points there, whereas Unity's Instantiate points it at the matching
            // copy.
            foreach (Component c in components) o.attach (c.copy ());
            o.transform.children = new List<Transform> ();
            o.transform.parentT = null;
            Transform.roots.Add (o.transform);
            o.transform.parent = parent;
            foreach (Transform child in transform.children) child.gameObject.copy (o.transform);
            foreach (MonoBehaviour b in o.GetComponents<MonoBehaviour> ()) b.call ("Awake");
            return o;
        }

        internal override void destroy () {
            destroyed = true;
            transform.siblings.Remove (transform);
            foreach (Transform child in transform.children.ToArray ()) child.gameObject.destroy ();
        }
    }

    public class Component : Object {
        public GameObject gameObject;

        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T> () {
            return gameObject.GetComponent<T> ();
        }

        /// <summary>The components of the object, then of its descendants depth first.</summary>
        public T[] GetComponentsInChildren<T> (bool includeInactive) {
            List<T> found = new List<T> ();
            transform.collect (found, includeInactive);
            return found.ToArray ();
        }

        internal Component copy () {
            return (Component)MemberwiseClone ();
        }
    }

    /// <summary>Positions and rotations are kept in world space; a parent only orders the hierarchy.</summary>
    public class Transform : Component {
        internal static List<Transform> roots = new List<Transform> ();
        internal Transform parentT;
        internal List<Transform> children = new List<Transform> ();

        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = new Vector3 (1, 1, 1);

        public Vector3 forward { get { return rotation * Vector3.forward; } }

        internal List<Transform> siblings { get { return parentT == null ? roots : parentT.children; } }

        public Transform parent {
            get { return parentT; }
            set {
                siblings.Remove (this);
                parentT = value;
                siblings.Add (this);
            }
        }

        public int GetSiblingIndex () {
            return siblings.IndexOf (this);
        }

        public void SetSiblingIndex (int index) {
            siblings.Remove (this);
            siblings.Insert (Math.Clamp (index, 0, siblings.Count), this);
        }

        internal void collect<T> (List<T> found, bool includeInactive) {
            if (!includeInactive && !gameObject.activeSelf)
                return;
            found.AddRange (gameObject.components.OfType<T> ());
            foreach (Transform child in children) child.collect (found, includeInactive);
        }
    }

    public class RectTransform : Transform {
        public Vector2 anchorMin;
        public Vector2 anchorMax;
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
    }

    public class Behaviour : Component {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour {
        internal static List<MonoBehaviour> all = new List<MonoBehaviour> ();
        internal bool started;

        /// <summary>Runs the routine to its first yield now; Engine.frame resumes it when it is due.</summary>
        public Coroutine StartCoroutine (IEnumerator routine) {
            Coroutine c = new Coroutine { owner = this, root = routine };
            c.stack.Push (routine);
            Coroutine.all.Add (c);
            c.step ();
            return c;
        }

        public void StopCoroutine (IEnumerator routine) {
            foreach (Coroutine c in Coroutine.all) if (c.root == routine) c.done = true;
        }

        /// <summary>Calls one of Unity's messages (Awake, Start, Update) if the script has it.</summary>
        internal void call (string message) {
            MethodInfo m = GetType ().GetMethod (message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (m != null)
                Engine.run (() => {
                    if (m.Invoke (this, null) is IEnumerator routine)
                        StartCoroutine (routine);
                });
        }
    }

    public class Coroutine {
        internal static List<Coroutine> all = new List<Coroutine> ();
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator> ();
        internal double resumeAt;
        internal bool done;

        /// <summary>Runs to the next yield: null waits a frame, WaitForSeconds game time, an IEnumerator runs nested.</summary>
        internal void step () {
            try {
                while (stack.Count > 0 && !done) {
                    if (!stack.Peek ().MoveNext ()) {
                        stack.Pop ();
                    } else if (stack.Peek ().Current is IEnumerator nested) {
                        stack.Push (nested);
                    } else {
                        WaitForSeconds wait = stack.Peek ().Current as WaitForSeconds;
                        resumeAt = Time.now + (wait != null ? wait.seconds : 0.5 / 60);
                        return;
                    }
                }
            } catch (Exception e) {
                Engine.log (e);
            }
            done = true;
        }
    }

    public class WaitForSeconds {
        internal float seconds;

        public WaitForSeconds (float seconds) {
            this.seconds = seconds;
        }
    }

    [AttributeUsage (AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute {
        public RequireComponent (Type type) {}
    }

    public static class Time {
        internal static int frames;
        internal static double now { get { return frames / 60.0; } }

        /// <summary>
        /// Every frame counts as exactly 1/60 second here, whereas Unity measures the real time
        /// between frames.
        /// </summary>
        public static float deltaTime { get { return 1f / 60; } }
        public static float time { get { return (float)now; } }
    }

    public struct Vector2 {
        public float x, y;

        public Vector2 (float x, float y) {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3 {
        public float x, y, z;

        public Vector3 (float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 forward { get { return new Vector3 (0, 0, 1); } }

        public static Vector3 operator + (Vector3 a, Vector3 b) {
            return new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator * (Vector3 a, float d) {
            return new Vector3 (a.x * d, a.y * d, a.z * d);
        }

        internal N.Vector3 n { get { return new N.Vector3 (x, y, z); } }

        internal static Vector3 of (N.Vector3 v) {
            return new Vector3 (v.X, v.Y, v.Z);
        }
    }

    /// <summary>Unity's rotations in degrees: Euler applies z, then x, then y.</summary>
    public struct Quaternion {
        internal N.Quaternion q;

        public static Quaternion identity { get { return new Quaternion { q = N.Quaternion.Identity }; } }

        public static Quaternion Euler (float x, float y, float z) {
            const float rad = MathF.PI / 180;
            return new Quaternion { q = N.Quaternion.CreateFromYawPitchRoll (y * rad, x * rad, z * rad) };
        }

        public static Quaternion Euler (Vector3 euler) {
            return Euler (euler.x, euler.y, euler.z);
        }

        public static Quaternion Slerp (Quaternion a, Quaternion b, float t) {
            return new Quaternion { q = N.Quaternion.Slerp (a.q, b.q, Math.Clamp (t, 0, 1)) };
        }

        public static Vector3 operator * (Quaternion rotation, Vector3 point) {
            return Vector3.of (N.Vector3.Transform (point.n, rotation.q));
        }

        /// <summary>The angles that Euler takes back to this rotation, each in 0..360.</summary>
        public Vector3 eulerAngles {
            get {
                float x = q.X, y = q.Y, z = q.Z, w = q.W;
                return new Vector3 (degrees (MathF.Asin (Math.Clamp (2 * (w * x - y * z), -1, 1))),
                                    degrees (MathF.Atan2 (2 * (x * z + w * y), 1 - 2 * (x * x + y * y))),
                                    degrees (MathF.Atan2 (2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));
            }
        }

        static float degrees (float rad) {
            float d = rad * 180 / MathF.PI;
            return d < 0 ? d + 360 : d;
        }
    }

    public struct Color {
        public float r, g, b, a;

        public Color (float r, float g, float b, float a) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Rect {
        public float x, y, width, height;

        public Rect (float x, float y, float width, float height) {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Bounds {
        public Vector3 size;
    }

    public static class Mathf {
        public static float Round (float f) {
            return (float)Math.Round (f);
        }
    }

    public static class Random {
        static System.Random random = new System.Random ();

        public static int Range (int min, int max) {
            return random.Next (min, max);
        }
    }

    public static class Debug {
        public static void Log (object message) {
            Console.WriteLine (message);
        }
    }

    public static class Screen {
        /// <summary>
        /// A fixed portrait size here, whereas Unity reports the real screen or window.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
    }

    public enum SystemLanguage { English, Russian, Unknown }

    public static class Application {
        public static bool quitCalled;

        /// <summary>From the machine's UI culture, as the phone's language.</summary>
        public static SystemLanguage systemLanguage {
            get {
                SystemLanguage language;
                // Only English and Russian are known here: a French UI culture gives the
                // EnglishName "French", which is not in the enum, so the result is Unknown,
                // whereas Unity would return SystemLanguage.French.
                return Enum.TryParse (new CultureInfo (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName).EnglishName, out language) ? language : SystemLanguage.Unknown;
            }
        }

        public static string persistentDataPath { get { return AppContext.BaseDirectory; } }

        public static void Quit () {
            // Only raises the flag that the host's loop reads; Unity's Quit closes the player.
            quitCalled = true;
        }

        public static void OpenURL (string url) {
            Console.WriteLine ("[open url] " + url);
        }
    }

    /// <summary>Kept in a file beside the program between launches, as on a phone.</summary>
    public static class PlayerPrefs {
        static Dictionary<string, string> prefs;

        static string file { get { return Path.Combine (Application.persistentDataPath, "playerprefs.txt"); } }

        static Dictionary<string, string> all {
            get {
                if (prefs == null)
                    prefs = File.Exists (file) ? File.ReadAllLines (file).Select (l => l.Split ('\t', 2)).ToDictionary (p => p [0], p => p [1]) : new Dictionary<string, string> ();
                return prefs;
            }
        }

        public static int GetInt (string key) {
            int value;
            return int.TryParse (GetString (key), out value) ? value : 0;
        }

        public static string GetString (string key) {
            string value;
            return all.TryGetValue (key, out value) ? value : "";
        }

        public static void SetInt (string key, int value) {
            SetString (key, value.ToString ());
        }

        public static void SetString (string key, string value) {
            all [key] = value;
            // The whole file is rewritten on every set, whereas Unity writes PlayerPrefs to disk
            // on Save or when the application quits.
            File.WriteAllLines (file, all.Select (p => p.Key + "\t" + p.Value));
        }

        public static void DeleteAll () {
            all.Clear ();
            File.Delete (file);
        }
    }

    public enum KeyCode { Escape }

    /// <summary>Keys by name; the host holds and releases them, and a release shows for one frame.</summary>
    public static class Input {
        static HashSet<string> held = new HashSet<string> ();
        internal static HashSet<string> up = new HashSet<string> ();

        public static bool GetKey (string name) {
            return held.Contains (name);
        }

        public static bool GetKeyUp (string name) {
            return up.Contains (name);
        }

        public static bool GetKeyUp (KeyCode key) {
            return GetKeyUp (key.ToString ().ToLower ());
        }

        public static void hold (string name) {
            held.Add (name);
        }

        public static void release (string name) {
            if (held.Remove (name))
                up.Add (name);
        }
    }

    public class AudioClip : Object {
        public float length;

        public static AudioClip Create (string name, int lengthSamples, int channels, int frequency, bool stream) {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    /// <summary>Plays nothing: Play prints the clip, and it is playing until its length has passed unless it loops.</summary>
    public class AudioSource : Behaviour {
        public AudioClip clip;
        public bool loop;
        public bool mute;
        bool playing;
        double startedAt;

        public bool isPlaying { get { return playing && (loop || Time.now - startedAt < clip.length); } }

        public void Play () {
            playing = true;
            startedAt = Time.now;
            Console.WriteLine ("[sound] " + clip.name + (mute ? " (muted)" : ""));
        }

        public void Stop () {
            playing = false;
        }
    }

    public class Animation : Behaviour {
        public string lastPlayed;

        /// <summary>
        /// Records the name and returns true for any name, whereas Unity returns false when the
        /// clip is not on the Animation.
        /// </summary>
        public bool Play (string animation) {
            lastPlayed = animation;
            return true;
        }
    }

    public class Texture2D : Object {
        public int width, height;
        Color[] pixels;

        public Texture2D (int width, int height) {
            this.width = width;
            this.height = height;
            pixels = new Color [width * height];
        }

        /// <summary>A block of pixels, row by row from the bottom left.</summary>
        public Color[] GetPixels (int x, int y, int blockWidth, int blockHeight) {
            Color[] block = new Color [blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
                Array.Copy (pixels, (y + row) * width + x, block, row * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels (Color[] colors) {
            colors.CopyTo (pixels, 0);
        }

        /// <summary>
        /// Empty here; in Unity this uploads the changed pixels to the graphics card.
        /// </summary>
        public void Apply () {}
    }

    public class Sprite : Object {
        public Texture2D texture;
        public Rect rect;
        public Rect textureRect;
        public float pixelsPerUnit = 100;

        public static Sprite Create (Texture2D texture, Rect rect, Vector2 pivot) {
            // The pivot is ignored here, whereas Unity keeps it as the sprite's pivot.
            return new Sprite { texture = texture, rect = rect, textureRect = rect };
        }
    }

    public class SpriteRenderer : Behaviour {
        public Sprite sprite;

        /// <summary>The world box of the sprite's rectangle after the object's scale and rotation; only its size is kept.</summary>
        public Bounds bounds {
            get {
                N.Vector3 min = new N.Vector3 (float.MaxValue), max = -min;
                for (int i = 0; i < 4; i++) {
                    N.Vector3 corner = (transform.rotation * new Vector3 ((i % 2 - 0.5f) * sprite.rect.width / sprite.pixelsPerUnit * transform.localScale.x,
                                                                          (i / 2 - 0.5f) * sprite.rect.height / sprite.pixelsPerUnit * transform.localScale.y, 0)).n;
                    min = N.Vector3.Min (min, corner);
                    max = N.Vector3.Max (max, corner);
                }
                return new Bounds { size = Vector3.of (max - min) };
            }
        }
    }

    public class AsyncOperation {
        internal string scene;
        public float progress;
        public bool isDone;
    }
}

namespace UnityEngine.UI {

    public class Image : Behaviour {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class Text : Behaviour {
        public string text;
    }
}

namespace UnityEngine.SceneManagement {

    public static class SceneManager {
        /// <summary>How the host builds each scene by name, as Unity loads it from the build.</summary>
        public static Dictionary<string, Action> builders = new Dictionary<string, Action> ();
        static List<AsyncOperation> loading = new List<AsyncOperation> ();

        public static void LoadScene (string sceneName) {
            // The old scene is destroyed and the new one built at once, whereas Unity's LoadScene
            // completes in the next frame.
            foreach (Transform root in Transform.roots.ToArray ()) Object.Destroy (root.gameObject);
            builders [sceneName] ();
        }

        public static AsyncOperation LoadSceneAsync (string sceneName) {
            AsyncOperation operation = new AsyncOperation { scene = sceneName };
            loading.Add (operation);
            return operation;
        }

        /// <summary>Each frame a load climbs 0.1 up to 0.9; the frame after, the scene replaces the old one.</summary>
        internal static void advance () {
            foreach (AsyncOperation operation in loading.ToArray ()) {
                if (operation.progress < 0.9f) {
                    operation.progress = Math.Min (0.9f, operation.progress + 0.1f);
                } else {
                    loading.Remove (operation);
                    LoadScene (operation.scene);
                    operation.progress = 1;
                    operation.isDone = true;
                }
            }
        }
    }
}
