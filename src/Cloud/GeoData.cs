/*
 * Serializable geo record that maps two geo-IP services' differently named fields into one shape,
 * so JsonUtility can save and reload it.
 */
using UnityEngine;

namespace Cloud
{
    [System.Serializable]
    public class GeoData
    {
        public string Ip;
        public string CountryCode;
        public string CountryName;

        public GeoData(FreeGeoIpData data)
        {
            Ip = data.ip;
            CountryCode = data.country_code;
            CountryName = data.country_name;
        }

        public GeoData(IpApiData data)
        {
            // ip-api reports the looked-up address in its query field.
            Ip = data.query;
            CountryCode = data.countryCode;
            CountryName = data.country;
        }
    }
}
