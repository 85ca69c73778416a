// Stand-in of the Unity engine, for running the game's scripts without Unity: scenes.
// Scenes are not written: the host registers, for each scene name, the scripts its root objects hold.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(string name) { this.name = name; }
        public string name { get; }
        public bool isLoaded { get { return SceneManager.loaded.Contains(name); } }
    }

    public static class SceneManager
    {
        sealed class Load { public string name; public LoadSceneMode mode; public AsyncOperation operation; }

        static readonly Dictionary<string, Type[]> _registered = new Dictionary<string, Type[]>();
        static readonly List<Load> _pending = new List<Load>();
        internal static readonly List<string> loaded = new List<string>();
        static string _active = "", _loading;

        /// <summary>The stand-in's own API, for the host: each root script of the scene gets a root object named after it.</summary>
        public static void Register(string sceneName, params Type[] rootScripts) { _registered[sceneName] = rootScripts; }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            _pending.Add(new Load { name = sceneName, mode = mode, operation = new AsyncOperation() });
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var load = new Load { name = sceneName, mode = mode, operation = new AsyncOperation() };
            _pending.Add(load);
            return load.operation;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            foreach (var g in PlayerLoop.Roots().Where(g => g.sceneName == scene.name)) PlayerLoop.DestroyNow(g);
            loaded.Remove(scene.name);
            return new AsyncOperation { isDone = true };
        }

        public static Scene GetActiveScene() { return new Scene(_active); }
        public static Scene GetSceneByName(string name) { return new Scene(loaded.Contains(name) ? name : null); }

        /// <summary>The scene that new objects go into: the one being loaded, else the active one.</summary>
        internal static string TargetScene { get { return _loading ?? _active; } }

        /// <summary>Loads asked for during the frame take effect at its end, as in Unity.</summary>
        internal static void EndOfFrame()
        {
            foreach (var load in _pending.Where(l => l.operation.allowSceneActivation).ToList())
            {
                _pending.Remove(load);
                if (!_registered.TryGetValue(load.name, out Type[] scripts))
                {
                    Debug.LogError("Scene '" + load.name + "' couldn't be loaded because it has not been registered.");
                    continue;
                }
                if (load.mode == LoadSceneMode.Single)
                {
                    foreach (var g in PlayerLoop.Roots()) PlayerLoop.DestroyNow(g);
                    loaded.Clear();
                    _active = load.name;
                }
                loaded.Add(load.name);
                _loading = load.name;
                try
                {
                    foreach (Type script in scripts) new GameObject(script.Name).AddComponent(script);
                }
                finally { _loading = null; }
                load.operation.isDone = true;
            }
        }

        internal static void Reset()
        {
            _pending.Clear();
            loaded.Clear();
            _active = "";
        }
    }
}
