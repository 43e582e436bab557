// Stand-in for GeoJSON.Net.Geometry (not served by any registry here): the polygon, ring and
// position members that Ralvaza.Open311.Models.GeographicArea reads, written and read as GeoJSON
// ({"type":"Polygon","coordinates":[[[lng,lat],...]]}) through Newtonsoft.
namespace GeoJSON.Net.Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The stub's checks stop short of GeoJSON.Net's in two places. GeoJSON.Net's LineString throws
    /// when given fewer than two positions, but this stub accepts any count. GeoJSON.Net's Polygon
    /// throws unless every ring is closed and has four or more positions, while this stub stores
    /// the rings unchecked.
    /// </summary>
    public interface IPosition
    {
        double Latitude { get; }

        double Longitude { get; }
    }

    public class Position : IPosition
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public class LineString
    {
        public LineString(IEnumerable<IPosition> coordinates)
        {
            Coordinates = new ReadOnlyCollection<IPosition>(coordinates.ToList());
        }

        public ReadOnlyCollection<IPosition> Coordinates { get; }
    }

    [JsonConverter(typeof(PolygonConverter))]
    public class Polygon
    {
        public Polygon(IEnumerable<LineString> coordinates)
        {
            Coordinates = new ReadOnlyCollection<LineString>(coordinates.ToList());
        }

        public ReadOnlyCollection<LineString> Coordinates { get; }
    }

    internal class PolygonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(Polygon);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var rings = (JArray)JObject.Load(reader)["coordinates"];
            return new Polygon(rings.Select(ring => new LineString(
                ring.Select(p => (IPosition)new Position((double)p[1], (double)p[0])))));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var polygon = (Polygon)value;
            new JObject(
                new JProperty("type", "Polygon"),
                new JProperty("coordinates", new JArray(polygon.Coordinates.Select(ring =>
                    new JArray(ring.Coordinates.Select(p => new JArray(p.Longitude, p.Latitude)))))))
                .WriteTo(writer);
        }
    }
}
