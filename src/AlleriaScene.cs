/*
 * Wraps Unity's SceneManager to switch, add, unload and reload scenes, and remembers, per
 * additively loaded scene name, a GameObject to bring back when that scene is unloaded. AddScene
 * and AddSceneAync record that parent before starting the additive load. Unload then reactivates
 * the recorded parent, sends it a "SceneCallback" message with the scene name, and forgets it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class AlleriaScene
{
    /// <summary>
    /// Keyed by scene name, with one parent per name, so a later registration for the same name
    /// replaces the earlier one.
    /// </summary>
    private static Dictionary<string, GameObject> _preScenes = new Dictionary<string, GameObject>();

    /// <summary>
    /// 跳转到其他场景(目的场景)
    /// </summary>
    /// <param name="name">Scene name.</param>
    public static void ToScene(string name)
    {
        SceneManager.LoadScene(name);
    }

    public static void ToSceneAync(string name)
    {
        // The returned AsyncOperation is discarded, so callers cannot observe when the load
        // finishes.
        SceneManager.LoadSceneAsync(name);
    }

    public static void AddScene(string name, GameObject parentGo = null)
    {
        AddSceneParentGameObject(name, parentGo);
        SceneManager.LoadScene(name, LoadSceneMode.Additive);
    }

    public static void AddSceneAync(string name, GameObject parentGo = null)
    {
        AddSceneParentGameObject(name, parentGo);
        SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
    }

    private static void AddSceneParentGameObject(string name, GameObject parentGo = null)
    {
        // A null parent leaves any earlier entry for this name untouched.
        if (parentGo != null)
        {
            if (_preScenes.ContainsKey(name))
            {
                _preScenes[name] = parentGo;
            }
            else
            {
                _preScenes.Add(name, parentGo);
            }
        }
    }

    public static void Unload(string name)
    {
        var scene = SceneManager.GetSceneByName(name);
        // For a scene that is not loaded nothing happens, and any recorded parent stays
        // registered.
        if (scene.isLoaded)
        {
            SceneManager.UnloadSceneAsync(scene);
            if (_preScenes.ContainsKey(name))
            {
                var parentGo = _preScenes[name];
                parentGo.SetActive(true);
                // With SendMessage's default options, Unity logs an error if no component on the
                // parent has a SceneCallback method.
                parentGo.SendMessage("SceneCallback", name);
                _preScenes.Remove(name);
            }
        }
    }

    public static bool IsInScene(string name)
    {
        var cur = SceneManager.GetActiveScene();
        // Only the active scene is compared, so a scene loaded additively but not active returns
        // false.
        return cur.name == name;
    }

    /// <summary>
    /// 重新加载当前Scene
    /// </summary>
    public static void Reload()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
