namespace Cloud
{
    /// <summary>
    /// The fields CountryDetector reads from the ip-api.com JSON reply; the names are the
    /// service's own.
    /// </summary>
    [System.Serializable]
    public class IpApiData
    {
        public string query;
        public string countryCode;
        public string country;
    }
}
