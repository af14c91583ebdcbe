// Stand-in for the relief-centre web service under /api/ReliefCenter/: answers every call the
// app makes from data.json and what it has received, kept in memory, and logs each request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
var users = new List<JsonObject>();
var helpRequests = new List<JsonObject>();
var safeRequests = new List<JsonObject>();
var centres = new List<JsonObject>();
var gate = new object();

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
var app = builder.Build();
var api = app.MapGroup("/api/ReliefCenter");

app.Use(async (context, next) =>
{
    context.Request.EnableBuffering();
    string body = await new StreamReader(context.Request.Body).ReadToEndAsync();
    context.Request.Body.Position = 0;
    Console.WriteLine(context.Request.Method + " " + context.Request.Path + context.Request.QueryString + " " + body);
    await next();
});

// Adds the body to its list and gives its id, counted from 1 per kind.
IResult Save(List<JsonObject> list, JsonObject body)
{
    lock (gate)
    {
        list.Add(body);
        return Results.Text(list.Count.ToString());
    }
}

// Updates the request whose id is the body's userId: 1 when there is one, else 0.
IResult Change(List<JsonObject> list, JsonObject body)
{
    lock (gate)
    {
        if (!int.TryParse((string)body["userId"], out int id) || id < 1 || id > list.Count)
        {
            return Results.Text("0");
        }
        foreach (var field in body.Where(f => f.Key != "userId"))
        {
            list[id - 1][field.Key] = field.Value?.DeepClone();
        }
        return Results.Text("1");
    }
}

double Coordinate(JsonNode value)
{
    return double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed) ? parsed : 0;
}

api.MapPost("/SaveUserDetails", (JsonObject body) => Save(users, body));
api.MapPost("/ChangeUserDetails", (JsonObject body) =>
{
    lock (gate)
    {
        if (!int.TryParse((string)body["userId"], out int id) || id < 1 || id > users.Count)
        {
            return Results.NotFound();
        }
        users[id - 1]["lat"] = (string)body["lat"];
        users[id - 1]["lon"] = (string)body["lon"];
        return Results.Text("1");
    }
});
api.MapGet("/GetBannerPath", () => Results.Text((string)data["banner"]));
api.MapGet("/GetReliefCentersList", () =>
{
    lock (gate)
    {
        var list = data["centres"].AsArray().Select(c => c.DeepClone()).ToList();
        list.AddRange(centres.Select(c => new JsonObject
        {
            ["lat"] = Coordinate(c["reliefCenter_Lat"]),
            ["lon"] = Coordinate(c["reliefCenter_Lon"]),
            ["name"] = (string)c["reliefCenter_Name"],
            ["addr"] = (string)c["reliefCenter_Address"],
            ["phn"] = c["rcContactPersonFirstPhone_No"] + " " + c["rcContactPersonSecoundPhone_No"] + " " + c["rcContactPersonThirdPhone_No"]
        }));
        return Results.Json(list);
    }
});
api.MapPost("/SaveHelpDetails", (JsonObject body) => Save(helpRequests, body));
api.MapPost("/SaveSafeUserDetails", (JsonObject body) => Save(safeRequests, body));
api.MapPost("/ChangeHelpDetails", (JsonObject body) => Change(helpRequests, body));
api.MapPost("/ChangeSafeDetails", (JsonObject body) => Change(safeRequests, body));
api.MapGet("/GetHelpLineList", () => Results.Json(data["helplines"]));
api.MapPost("/SaveReliefCenter", (JsonObject body) => Save(centres, body));
api.MapGet("/GetStateList", () => Results.Json(data["states"]));
api.MapGet("/DistrictList", () => Results.Json(data["districts"]));

app.Run();
