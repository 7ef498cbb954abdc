/*
 * Deactivates every object in ObjectsToDelete on Awake; they are hidden, not destroyed.
 */
using UnityEngine;

namespace UI {
   public class ReleaseDeleter : MonoBehaviour {
      public GameObject[] ObjectsToDelete;

      private void Awake() {
         foreach (GameObject go in ObjectsToDelete) {
            go.SetActive(false);
         }
      }
   }
}
