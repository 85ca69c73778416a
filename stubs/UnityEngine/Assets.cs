// Stand-in of the Unity engine, for running the game's scripts without Unity: Resources and assets.
// Text comes from the Resources folder beside the program; art, sound and prefabs are blank placeholders.
// A blank sound clip lasts 3 s, so the reports the game times by their sound stay long enough to read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>Blank frames that LoadAll gives for art: enough for the largest index its callers use (30 kingdom flags by 4 frames).</summary>
        const int BlankFrames = 120;

        static readonly Dictionary<(string, Type), Object> _loaded = new Dictionary<(string, Type), Object>();

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance == typeof(TextAsset))
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
                return File.Exists(file) ? new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) } : null;
            }
            if (!_loaded.TryGetValue((path, systemTypeInstance), out Object asset))
                _loaded[(path, systemTypeInstance)] = asset = Blank(path, systemTypeInstance);
            return asset;
        }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(TextAsset))
            {
                string dir = Path.Combine(AppContext.BaseDirectory, "Resources", path);
                return Directory.Exists(dir)
                    ? Directory.GetFiles(dir, "*.txt").OrderBy(f => f).Select(f => (T)Load(Path.Combine(path, Path.GetFileNameWithoutExtension(f)), typeof(T))).ToArray()
                    : new T[0];
            }
            return Enumerable.Range(0, BlankFrames).Select(i => (T)Blank(path + "_" + i, typeof(T))).ToArray();
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var key in _loaded.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList()) _loaded.Remove(key);
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }

        /// <summary>A placeholder: a prefab is a blank object outside every scene, a component sits on one.</summary>
        static Object Blank(string path, Type type)
        {
            string name = Path.GetFileName(path);
            if (type == typeof(GameObject)) return new GameObject(name, true);
            if (typeof(Component).IsAssignableFrom(type)) return new GameObject(name, true).GetComponent(type);
            var blank = (Object)Activator.CreateInstance(type, true);
            blank.name = name;
            return blank;
        }
    }

    public class TextAsset : Object
    {
        internal TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public class Sprite : Object { }

    public class AudioClip : Object
    {
        public float length { get { return 3; } }
    }

    /// <summary>Holds its settings; nothing is heard.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1;
        public void Play() { }
        public void PlayDelayed(float delay) { }
        public void Pause() { }
        public void UnPause() { }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1) { }
    }

    public class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
        public static float volume { get; set; } = 1;
    }

    public class Animator : Behaviour
    {
        public void SetTrigger(string name) { }
        public void SetFloat(string name, float value) { }
    }

    public class Canvas : Behaviour { }

    public sealed class CanvasRenderer : Component { }

    /// <summary>A plain camera with no rotation, looking along +z, projecting orthographically (half-height 5, 16:9).</summary>
    public class Camera : Behaviour
    {
        const float HalfHeight = 5, HalfWidth = HalfHeight * 16 / 9;
        static Camera _main;

        public static Camera main
        {
            get
            {
                if (_main == null) _main = new GameObject("Main Camera").AddComponent<Camera>();
                return _main;
            }
        }

        public float fieldOfView { get; set; } = 60;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 d = position - transform.position;
            return new Vector3(d.x / (2 * HalfWidth) + 0.5f, d.y / (2 * HalfHeight) + 0.5f, d.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return transform.position + new Vector3((position.x - 0.5f) * 2 * HalfWidth, (position.y - 0.5f) * 2 * HalfHeight, position.z);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            return new Ray(ViewportToWorldPoint(new Vector3(position.x, position.y, 0)), new Vector3(0, 0, 1));
        }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

        /// <summary>A blank sprite of that name.</summary>
        public Sprite GetSprite(string name)
        {
            if (!_sprites.TryGetValue(name, out Sprite sprite)) _sprites[name] = sprite = new Sprite { name = name };
            return sprite;
        }
    }
}
