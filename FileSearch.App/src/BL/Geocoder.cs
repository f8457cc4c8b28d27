/*
 * Reverse-geocodes a coordinate by calling the Google Maps geocoding JSON endpoint with the stored
 * key and reading the reply as GoogleMapsGeocodingModel. The GOOGLE_APIS_URL environment variable,
 * when set, replaces the default host. Both numbers use invariant culture, so a comma-decimal
 * locale still sends a pair like 19.4,-99.1.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using FileSearch.App.BL.Interfaces;
using FileSearch.App.BL.Model;
using Valrotra.XamSupport.Rest;

namespace FileSearch.App.BL
{
    public class Geocoder : IGeocoder
    {
        private HttpClient client;
        private string ApiKey;

        public Geocoder(HttpClient client, string ApiKey)
        {
            this.ApiKey = ApiKey;
            this.client = client;
        }

        public async Task<GoogleMapsGeocodingModel> GetAddress(double Latitude, double Longitude)
        {
            var rootUrl = Environment.GetEnvironmentVariable("GOOGLE_APIS_URL") ?? @"https://maps.googleapis.com";
            var fullUrl = $"/maps/api/geocode/json" +
                "?latlng=" + Latitude.ToString(CultureInfo.InvariantCulture) + "," + Longitude.ToString(CultureInfo.InvariantCulture) +
                "&key=" + ApiKey;
            // No auth service and an empty API version are passed for this outside host.
            return await RestHelpers.Get<GoogleMapsGeocodingModel>(client, rootUrl, fullUrl, "", null);
        }
    }
}
