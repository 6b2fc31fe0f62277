using UnityEngine;

public static class AssetManager
{
    /// <summary>Loads the prefab from Resources and calls back at once.</summary>
    public static void LoadPrefab(string path, System.Action<GameObject, string> callback)
    {
        callback(Resources.Load<GameObject>(path), path);
    }
}
