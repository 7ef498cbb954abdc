namespace Cloud
{
    /// <summary>
    /// The fields CountryDetector reads from the freegeoip.net JSON reply; the names are the
    /// service's own.
    /// </summary>
    [System.Serializable]
    public class FreeGeoIpData
    {
        public string ip;
        public string country_code;
        public string country_name;
    }
}
