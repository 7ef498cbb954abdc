/*
 * Caches its Text component in Awake, then in Start shows the AdMob device ID under a DeviceId
 * heading.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Utils
{
    [RequireComponent(typeof(Text))]
    public class DeviceInfoText : MonoBehaviour
    {
        private Text _text;

        private void Awake()
        {
            _text = GetComponent<Text>();
        }

        private void Start()
        {
            _text.text = "DeviceId\n" + DeviceInfo.GetAndroidAdMobID();
        }
    }
}
