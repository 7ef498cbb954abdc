using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Utils
{
    public static class DeviceInfo
    {
        /// <summary>
        /// The id AdMob asks for to register a test device: the MD5 of the device id in upper-case
        /// hex.
        /// </summary>
        public static string GetAndroidAdMobID()
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier));
            return Convert.ToHexString(hash);
        }
    }
}
