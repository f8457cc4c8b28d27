/*
 * Turns a latitude and longitude into a Google Maps geocoding result.
 */
using System.Threading.Tasks;
using FileSearch.App.BL.Model;

namespace FileSearch.App.BL.Interfaces
{
    public interface IGeocoder
    {
        Task<GoogleMapsGeocodingModel> GetAddress(double Latitude, double Longitude);
    }
}
