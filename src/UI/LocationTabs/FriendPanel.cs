/*
 * Fills a friend entry with the avatar sprite and the prestige rounded down to a whole number.
 */
using Cloud;
using UnityEngine;
using UnityEngine.UI;

namespace UI.LocationTabs
{
    public class FriendPanel : MonoBehaviour
    {
        public Image Avatar;
        public Text Prestige;

        public void SetFriend(FbUser data)
        {
            Avatar.sprite = data.Avatar;
            Prestige.text = Mathf.FloorToInt(data.Prestige).ToString();
        }
    }
}
