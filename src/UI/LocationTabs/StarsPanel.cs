/*
 * Shows a value as a row of stars: the first value icons get FullStar and the rest get EmptyStar,
 * with value clamped to 0..Icons.Length. For example, 3 on five icons gives three full and two
 * empty stars, and 9 fills all five.
 */
using UnityEngine;

namespace UI.LocationTabs
{
    public class StarsPanel : MonoBehaviour
    {
        public Sprite FullStar;
        public Sprite EmptyStar;

        public UnityEngine.UI.Image[] Icons;

        public void SetValue(int value)
        {
            value = Mathf.Clamp(value, 0, Icons.Length);
            for (int i = 0; i < Icons.Length; i++)
            {
                Icons[i].sprite = value > i ? FullStar : EmptyStar;
            }
        }
    }
}
