/*
 * Forwards a scene name to the persistent SceneSystem singleton's ChangeScene.
 */
using UnityEngine;

namespace Utils
{
    public class ButtonHelper : MonoBehaviour
    {
        public void LoadScene(string sceneName)
        {
            PersistentSingleton<SceneSystem>.Instance.ChangeScene(sceneName);
        }
    }
}
