/*
 * The property names match the snake_case JSON fields of a Google Maps Geocoding response, so a
 * JSON deserializer can fill these classes by name: a status string plus a list of results, each
 * with its address components and type tags.
 */
using System.Collections.Generic;

namespace FileSearch.App.BL.Model
{
    public class AddressComponent
    {
        public string long_name { get; set; }
        public string short_name { get; set; }
        public List<string> types { get; set; }
    }

    public class Result
    {
        public List<AddressComponent> address_components { get; set; }
        public string formatted_address { get; set; }
        public string place_id { get; set; }
        public List<string> types { get; set; }
    }


    public class GoogleMapsGeocodingModel
    {
        public List<Result> results { get; set; }
        public string status { get; set; }
    }
}
