/*
 * Awake sets all four FreeModifier corner radii to this object's RectTransform height
 * (GetComponentInParent checks the object itself first); later resizes aren't followed.
 */
using UnityEngine;

namespace UI {
   [RequireComponent(typeof(FreeModifier))]
   public class RoundFitToHeight : MonoBehaviour {
      private void Awake() {
         FreeModifier modifier = GetComponent<FreeModifier>();
         RectTransform rect = GetComponentInParent<RectTransform>();
         float height = rect.rect.height;
         modifier.Radius = new Vector4(height, height, height, height);
      }
   }
}
