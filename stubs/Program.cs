// Stand-in for the outside machine-learning Request-Response Service (RRS) web service that the page calls.
// It serves its input columns as OData $metadata and scores a request as the sum of its Double columns.
// Usage: dotnet run --project stubs -- PORT API_KEY Column:Double|String ...
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

// Serves one request at a time, and every workspace and service id in the path gets the same
// columns, the same API key and the same scoring, because the route patterns match those segments
// with discards.
var key = args[1];
var columns = args.Skip(2).Select(arg => arg.Split(':')).ToDictionary(pair => pair[0], pair => pair[1]);

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
listener.Start();
Console.WriteLine($"RRS stand-in on http://127.0.0.1:{args[0]}/");

while (true)
{
    var context = listener.GetContext();
    var (status, contentType, body) = Handle(context.Request);
    var bytes = Encoding.UTF8.GetBytes(body);
    context.Response.StatusCode = status;
    context.Response.ContentType = contentType + "; charset=utf-8";
    context.Response.ContentLength64 = bytes.Length;
    context.Response.OutputStream.Write(bytes);
    context.Response.Close();
}

(int, string, string) Handle(HttpListenerRequest request)
{
    var path = request.Url!.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
    // GET /odata/workspaces/{ws}/services/{service}/$metadata
    if (request.HttpMethod == "GET" && path is ["odata", "workspaces", _, "services", _, "$metadata"])
        return (200, "application/xml", Metadata());
    // POST /workspaces/{ws}/services/{service}/score
    if (request.HttpMethod == "POST" && path is ["workspaces", _, "services", _, "score"])
        return Score(request);
    return Error(404, "NotFound", "No such endpoint");
}

// One <Parameter> element a line: the page's parser takes one column name per line.
string Metadata() =>
    "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
    "<edmx:Edmx Version=\"1.0\" xmlns:edmx=\"http://schemas.microsoft.com/ado/2007/06/edmx\">\n" +
    "  <edmx:DataServices>\n" +
    "    <Schema Namespace=\"RRS\" xmlns=\"http://schemas.microsoft.com/ado/2008/09/edm\">\n" +
    "      <EntityContainer Name=\"Service\">\n" +
    "        <FunctionImport Name=\"score\">\n" +
    string.Concat(columns.Select(column => $"          <Parameter Name=\"{column.Key}\" Type=\"Edm.{column.Value}\" />\n")) +
    "        </FunctionImport>\n" +
    "      </EntityContainer>\n" +
    "    </Schema>\n" +
    "  </edmx:DataServices>\n" +
    "</edmx:Edmx>\n";

(int, string, string) Score(HttpListenerRequest request)
{
    if (request.Headers["Authorization"] != "Bearer " + key)
        return Error(401, "Unauthorized", "The API key is missing or wrong");

    JsonNode? body;
    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
    {
        try { body = JsonNode.Parse(reader.ReadToEnd()); }
        catch (JsonException e) { return Error(400, "BadRequest", "The body is not JSON: " + e.Message); }
    }

    var features = body?["Instance"]?["FeatureVector"];
    double score = 0;
    foreach (var (name, type) in columns)
    {
        var value = features?[name]?.ToString();
        if (value == null)
            return Error(400, "BadRequest", $"Column {name} is missing");
        if (type != "Double")
            continue;
        if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
            return Error(400, "BadRequest", $"Column {name} must be a number");
        score += number;
    }

    var result = new JsonObject { ["Id"] = body?["Id"]?.DeepClone(), ["FeatureVector"] = features?.DeepClone(), ["Score"] = score };
    return (200, "application/json", result.ToJsonString());
}

(int, string, string) Error(int status, string code, string message) =>
    (status, "application/json", new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } }.ToJsonString());
