// Stand-in for the Unity engine: a scene of game objects with components, and the engine settings
// that the mod changes. Only the members that the mod and the host's part call; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    // A rotation held as its Euler angles, which is all that the mod reads of one.
    public struct Quaternion
    {
        public static readonly Quaternion identity;

        public Vector3 eulerAngles;

        public static Quaternion Euler(Vector3 euler) => new Quaternion { eulerAngles = euler };
    }

    public class Object
    {
        public string name { get; set; }

        // Copies a game object with its children and components into the scene.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject copy = GameObject.Copy(original as GameObject, null);
            copy.name += "(Clone)";
            copy.transform.position = position;
            copy.transform.eulerAngles = rotation.eulerAngles;
            return copy as T;
        }

        // Active scene objects only, where Resources.FindObjectsOfTypeAll sees all that is loaded.
        public static T[] FindObjectsOfType<T>() where T : Object => Loaded<T>(true);

        internal static T[] Loaded<T>(bool activeInScene) where T : Object
        {
            return GameObject.all.Where(g => !activeInScene || (!g.asset && g.activeInHierarchy))
                .SelectMany(g => new Object[] { g }.Concat(g.components)).OfType<T>().ToArray();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        internal bool asset;

        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)AddComponent(typeof(Transform));
            all.Add(this);
        }

        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        // Finds an active scene object by its name, or by a path of names joined with '/'.
        public static GameObject Find(string name)
        {
            string[] path = name.Split('/');
            return all.FirstOrDefault(g => !g.asset && g.activeInHierarchy && EndsWith(g.transform, path, path.Length));
        }

        private static bool EndsWith(Transform transform, string[] path, int count)
        {
            return count == 0 || (transform != null && transform.gameObject.name == path[count - 1] && EndsWith(transform.parent, path, count - 1));
        }

        // Finds the object at the path below the given roots, creating what is missing.
        internal static GameObject MakePath(string path, List<GameObject> roots, bool asset)
        {
            GameObject parent = null;
            foreach (string name in path.Split('/'))
            {
                GameObject next = (parent == null ? roots : parent.transform.children.Select(t => t.gameObject)).FirstOrDefault(g => g.name == name);
                if (next == null)
                {
                    next = new GameObject(name) { asset = asset };
                    next.transform.SetParent(parent?.transform);
                    if (parent == null)
                    {
                        roots.Add(next);
                    }
                }
                parent = next;
            }
            return parent;
        }

        internal static GameObject Copy(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name) { activeSelf = original.activeSelf };
            copy.transform.SetParent(parent);
            copy.transform.position = original.transform.position;
            copy.transform.eulerAngles = original.transform.eulerAngles;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component component in original.components.Skip(1))
            {
                Component clone = component.Clone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            foreach (Transform child in original.transform.children)
            {
                Copy(child.gameObject, copy.transform);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        internal Component Clone() => (Component)MemberwiseClone();
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 world;

        public Transform parent { get; private set; }
        public Vector3 eulerAngles { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        // Moving an object moves its children by as much.
        public Vector3 position
        {
            get => world;
            set
            {
                Vector3 offset = value - world;
                world = value;
                foreach (Transform child in children)
                {
                    child.position += offset;
                }
            }
        }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
        }
    }

    public class Camera : Component
    {
        public float farClipPlane { get; set; } = 1000f;
    }

    public class LightmapData
    {
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; }
    }

    public static class Time
    {
        // Game time, as a double so that many short frames add up to whole seconds.
        internal static double now;

        public static float timeScale { get; set; }
        public static float time => (float)now;
    }

    public static class Application
    {
        // Ends the play; the process that hosts it goes on.
        public static void Quit() => GameStandIn.Game.Playing = false;
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Loaded<T>(false);
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    // Real bundles are built in the Unity editor. This one reads a text file with a line for each
    // object: its path, then optionally a component type's name, e.g. "Root/Child TMP_Text".
    public class AssetBundle
    {
        private readonly List<GameObject> roots = new List<GameObject>();

        // Null for a file that is missing or empty, as Unity gives for a file that is no bundle.
        public static AssetBundle LoadFromFile(string path)
        {
            string[] lines = File.Exists(path) ? File.ReadAllLines(path).Where(l => l.Trim() != "").ToArray() : new string[0];
            if (lines.Length == 0)
            {
                return null;
            }
            AssetBundle bundle = new AssetBundle();
            foreach (string[] words in lines.Select(l => l.Trim().Split(' ')))
            {
                GameObject asset = GameObject.MakePath(words[0], bundle.roots, true);
                if (words.Length > 1)
                {
                    asset.AddComponent(typeof(Component).Assembly.GetTypes().First(t => t.Name == words[1]));
                }
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => roots.OfType<T>().FirstOrDefault(o => o.name == name);

        // The mod unloads with false, which keeps the loaded objects; the stand-in holds no file open.
        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }
}
