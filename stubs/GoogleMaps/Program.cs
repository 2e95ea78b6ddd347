// Google Directions API stand-in (not Google's service): answers
// GET /maps/api/directions/json?origin=lat,lng&destination=lat,lng&key=K on this machine with a
// Directions-shaped JSON computed from the input: one route with one leg between the two points,
// whose distance is the great-circle distance and whose duration follows from it at 40 km/h.
// No key answers REQUEST_DENIED; a point that is not a number pair answers INVALID_REQUEST.
using System.Globalization;
using System.Net;
using System.Text.Json;

string prefix = Environment.GetEnvironmentVariable("GOOGLEMAPS_PREFIX") ?? "http://127.0.0.1:8090/";
var listener = new HttpListener();
listener.Prefixes.Add(prefix);
listener.Start();
Console.WriteLine($"Google Directions stand-in on {prefix}maps/api/directions/json");
while (true)
{
    var context = await listener.GetContextAsync();
    var query = context.Request.QueryString;
    var body = JsonSerializer.SerializeToUtf8Bytes(Directions(query["origin"], query["destination"], query["key"]));
    context.Response.ContentType = "application/json; charset=UTF-8";
    await context.Response.OutputStream.WriteAsync(body);
    context.Response.Close();
}

static object Directions(string origin, string destination, string key)
{
    // Any non-blank key passes here; Google's service also answers REQUEST_DENIED for a key it
    // does not accept.
    if (string.IsNullOrWhiteSpace(key))
        return new { error_message = "The request is missing an API key.", routes = Array.Empty<object>(), status = "REQUEST_DENIED" };
    if (Point(origin) is not (double lat1, double lng1))
        return new { error_message = "Invalid request. Invalid 'origin' parameter.", routes = Array.Empty<object>(), status = "INVALID_REQUEST" };
    if (Point(destination) is not (double lat2, double lng2))
        return new { error_message = "Invalid request. Invalid 'destination' parameter.", routes = Array.Empty<object>(), status = "INVALID_REQUEST" };

    double Radians(double degrees) => degrees * Math.PI / 180;
    double h = Math.Pow(Math.Sin(Radians(lat2 - lat1) / 2), 2)
        + Math.Cos(Radians(lat1)) * Math.Cos(Radians(lat2)) * Math.Pow(Math.Sin(Radians(lng2 - lng1) / 2), 2);
    int metres = (int)Math.Round(2 * 6371000 * Math.Asin(Math.Sqrt(h)));
    int seconds = (int)Math.Round(metres / (40000 / 3600.0));
    int minutes = Math.Max(1, (int)Math.Round(seconds / 60.0));
    string duration = minutes < 60 ? $"{minutes} mins" : $"{minutes / 60} hours {minutes % 60} mins";
    string distance = metres < 1000 ? $"{metres} m" : (metres / 1000.0).ToString("0.0", CultureInfo.InvariantCulture) + " km";
    var start = new { lat = lat1, lng = lng1 };
    var end = new { lat = lat2, lng = lng2 };
    return new
    {
        geocoded_waypoints = Array.Empty<object>(),
        routes = new[]
        {
            new
            {
                bounds = new { northeast = new { lat = Math.Max(lat1, lat2), lng = Math.Max(lng1, lng2) }, southwest = new { lat = Math.Min(lat1, lat2), lng = Math.Min(lng1, lng2) } },
                legs = new[]
                {
                    new
                    {
                        // Each leg has a single step covering it, with no instructions or
                        // polyline, where Google's service gives turn-by-turn steps.
                        distance = new { text = distance, value = metres },
                        duration = new { text = duration, value = seconds },
                        start_location = start,
                        end_location = end,
                        steps = new[] { new { distance = new { text = distance, value = metres }, duration = new { text = duration, value = seconds }, start_location = start, end_location = end, travel_mode = "DRIVING" } },
                    },
                },
                summary = "",
                warnings = Array.Empty<string>(),
            },
        },
        status = "OK",
    };
}

static (double, double)? Point(string text)
{
    // Only a "lat,lng" pair is read; Google's service also takes an address or place name and
    // geocodes it, where this stub answers INVALID_REQUEST.
    var parts = (text ?? "").Split(',');
    return parts.Length == 2
        && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double lat)
        && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double lng)
        ? (lat, lng) : null;
}
