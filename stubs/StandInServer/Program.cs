// Stand-in server for the outside services the board utility calls, which cannot be had here:
// the admin web service (sites, receiver configurations), the device service (creates a device
// and its pass) and the firmware download. It listens on the URL in appsettings.json
// (http://localhost:5080, where settings.json points), or on --urls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

StandInServer.Build(args).Run();

public static class StandInServer
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        var app = builder.Build();

        var sitesJson = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sites.json"));
        var siteIDs = JsonDocument.Parse(sitesJson).RootElement.EnumerateArray().Select(s => s.GetProperty("siteID").GetInt32()).ToHashSet();
        var receiverConfigs = new List<ReceiverConfigRecord>();

        app.MapGet("/api/sites", () => Results.Text(sitesJson, "application/json"));

        app.MapGet("/api/sites/{siteID:int}/receiverconfigs", (int siteID) =>
        {
            lock (receiverConfigs)
                return Results.Ok(receiverConfigs.Where(r => r.SiteID == siteID).ToList());
        });

        // A board flashed again replaces its earlier record.
        app.MapPost("/api/receiverconfigs", (ReceiverConfigRecord receiverConfig) =>
        {
            if (!siteIDs.Contains(receiverConfig.SiteID))
                return Results.BadRequest("Unknown site " + receiverConfig.SiteID + ".");
            if (string.IsNullOrEmpty(receiverConfig.ReceiverMAC) || string.IsNullOrEmpty(receiverConfig.ReceiverConfigJson))
                return Results.BadRequest("A receiver configuration needs a MAC and its config JSON.");

            lock (receiverConfigs)
            {
                receiverConfigs.RemoveAll(r => r.ReceiverMAC == receiverConfig.ReceiverMAC);
                receiverConfigs.Add(receiverConfig);
            }
            return Results.Ok();
        });

        // The device service: each request with the right token gets a new device with a pass of
        // its own and the labels it sent.
        var vconToken = app.Configuration["VconToken"];
        var deviceCount = 0;
        app.MapPost("/vcon/devices", (HttpRequest request, JsonElement device) =>
        {
            if (request.Headers.Authorization.ToString() != "Bearer " + vconToken)
                return Results.Unauthorized();

            return Results.Ok(new
            {
                did = Interlocked.Increment(ref deviceCount),
                pass = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(),
                labels = device.GetProperty("labels"),
                created_at = DateTime.UtcNow.ToString("o")
            });
        });

        app.MapGet("/firmware/4m.full.hex", () => Results.File(Path.Combine(AppContext.BaseDirectory, "4m.full.hex"), "application/octet-stream"));

        return app;
    }
}

public record ReceiverConfigRecord(string ReceiverConfigJson, string ReceiverMAC, bool IsPoe, int SiteID);
