/*
 * Loads scenes either at once or through a preload that is held back until ToScene activates it.
 * Names of scenes entered through ToScene are kept, so PreloadScene skips them and any name
 * already pending. Unload leaves that list unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class SceneHelper
{
    private static List<string> _loadedScene = new List<string>();
    private static Dictionary<string, AsyncOperation> _sceneLoaders = new Dictionary<string, AsyncOperation>();

    public static bool IsInScene(string name)
    {
        return (SceneManager.GetActiveScene().name == name);
    }

    public static void PreloadScene(string name, bool signleOrAddtive = true)
    {
        if (!_sceneLoaders.ContainsKey(name) && !_loadedScene.Contains(name))
        {
            // True means Single mode, replacing current scenes; false adds the scene.
            AsyncOperation operation = SceneManager.LoadSceneAsync(name, signleOrAddtive ? LoadSceneMode.Single : LoadSceneMode.Additive);
            // Holding activation keeps the loaded scene inactive until ToScene releases it.
            operation.allowSceneActivation = false;
            _sceneLoaders.Add(name, operation);
        }
    }

    public static void Reload()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public static void ToScene(string name, bool signleOrAddtive = true)
    {
        // A preloaded scene keeps the mode chosen at preload time; the mode passed here only
        // applies to a direct load.
        if (_sceneLoaders.ContainsKey(name))
        {
            AsyncOperation operation = _sceneLoaders[name];
            _sceneLoaders.Remove(name);
            operation.allowSceneActivation = true;
        }
        else
        {
            SceneManager.LoadScene(name, signleOrAddtive ? LoadSceneMode.Single : LoadSceneMode.Additive);
        }
        if (!_loadedScene.Contains(name))
        {
            _loadedScene.Add(name);
        }
    }

    public static void Unload(string name)
    {
        Scene sceneByName = SceneManager.GetSceneByName(name);
        if (sceneByName.isLoaded)
        {
            SceneManager.UnloadSceneAsync(sceneByName);
        }
    }
}
