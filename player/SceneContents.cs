using UnityEngine;

/// <summary>
/// What each scene holds: the components whose Start and Update drive it, wired with the game data
/// that the scene would have referenced, created inactive and woken together as a scene load does.
/// Scenes themselves are not written.
/// </summary>
public static class SceneContents
{
    public static void Build(string sceneName)
    {
        switch (sceneName)
        {
            case "Boot":
                Create<VariantLoader>("VariantLoader");
                break;
        }
    }

    private static T Create<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var component = go.AddComponent<T>();
        go.SetActive(true);
        return component;
    }
}
