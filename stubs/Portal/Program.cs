// Stand-in for the portal's web server, which can't be had here. Usage: Portal PORT DATAFOLDER.
// On 127.0.0.1:PORT it serves the newest version of TalmeDor (DATAFOLDER/TalmeDor.version), the
// documents DATAFOLDER/<guid>.doc behind .doc links, and takes them back by upload.
using System.Text.RegularExpressions;

var port = args[0];
var data = Path.GetFullPath(args[1]);
Directory.CreateDirectory(data);
var documentName = new Regex(@"^[0-9a-fA-F]{8}(-[0-9a-fA-F]{4}){3}-[0-9a-fA-F]{12}\.doc$");

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
var app = builder.Build();
app.Urls.Add("http://127.0.0.1:" + port);

app.MapGet("/TalmeDor.version", () => File.Exists(Path.Combine(data, "TalmeDor.version"))
    ? Results.Text(File.ReadAllText(Path.Combine(data, "TalmeDor.version")))
    : Results.NotFound());

// A .doc link names its document by its last "=" value ("...?filename=<guid>.doc") or else by
// its last path segment ("/<program>/<guid>.doc"), as the program reads it.
app.MapGet("/{**path}", (HttpRequest request) =>
{
    var url = request.Path + request.QueryString;
    var name = url.Substring(url.LastIndexOf('=') + 1);
    if (!documentName.IsMatch(name))
        name = request.Path.Value.Substring(request.Path.Value.LastIndexOf('/') + 1);
    var file = Path.Combine(data, name);
    return documentName.IsMatch(name) && File.Exists(file)
        ? Results.File(file, "application/msword")
        : Results.NotFound();
});

app.MapPost("/{program}/publicup/zsfeltoltes.aspx", async (HttpRequest request, string filename) =>
{
    var body = new MemoryStream();
    await request.Body.CopyToAsync(body);
    if (filename == null || !documentName.IsMatch(filename))
        return Results.Text("Hibás fájlnév!");
    if (body.Length == 0)
        return Results.Text("Üres dokumentum!");
    await File.WriteAllBytesAsync(Path.Combine(data, filename), body.ToArray());
    return Results.Text("Sikeres feltöltés!");
});

app.Run();
