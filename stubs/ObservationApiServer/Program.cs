// A replacement for the servers the app talks to (the Observation API and the log manager),
// written for running the app here. It follows ../shared/gaps/server.md: paths, headers,
// statuses and JSON shapes are the ones the client in the core library uses.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using NORVEVIA.ObservationApi.DataTransferObjects;
using Norvevia.LogManager.DataTransferObjects;

namespace ObservationApiServer
{
    // The replacement server. Options: --urls (default http://127.0.0.1:5080), --seed FILE
    // (default: seed.json beside the assembly) and --delay MS (each answer comes that much later,
    // as over a slow connection; default 0). Everything posted is kept in memory.
    public class ObservationApiServer
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        // Builds the app without starting it, so a test can call StartAsync and StopAsync.
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            // ASP.NET Core logs request URLs with their query; sign-in carries the password there.
            builder.Logging.AddFilter("Microsoft.AspNetCore", Microsoft.Extensions.Logging.LogLevel.Warning);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            }
            var seedPath = builder.Configuration["seed"];
            if (string.IsNullOrEmpty(seedPath))
            {
                seedPath = Path.Combine(AppContext.BaseDirectory, "seed.json");
            }
            var store = ObservationStore.Load(Path.GetFullPath(seedPath));
            builder.Services.AddSingleton(store);
            int.TryParse(builder.Configuration["delay"], out var delay);

            var app = builder.Build();
            var prefix = "/" + store.PathPrefix.Trim('/');
            app.Use(async (ctx, next) =>
            {
                // The client may send "//" (a base URI ending in '/'), the API may sit under a
                // prefix, and the log manager's address ends in ".../api//logentries".
                var path = Regex.Replace(ctx.Request.Path.Value ?? "/", "/{2,}", "/");
                if (prefix.Length > 1 && path.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase))
                {
                    path = path.Substring(prefix.Length);
                }
                if (path.EndsWith("/logentries", StringComparison.OrdinalIgnoreCase))
                {
                    path = "/logentries";
                }
                ctx.Request.Path = new PathString(path);
                await Task.Delay(delay);
                await next(ctx);
                var session = ctx.Request.Headers["X-Session-Id"].ToString();
                var part = ctx.Request.Headers["X-Part-Index"].ToString();
                app.Logger.LogInformation("{Method} {Path} -> {Status}{Session}{Part}",
                    ctx.Request.Method, path, ctx.Response.StatusCode,
                    session.Length > 0 ? " session " + session : "",
                    part.Length > 0 ? " part " + part + "/" + ctx.Request.Headers["X-Total-Part-Count"] : "");
            });
            app.UseRouting();
            MapEndpoints(app, store);
            return app;
        }

        private static void MapEndpoints(WebApplication app, ObservationStore store)
        {
            app.MapGet("/isalive", ctx => KeyValid(ctx, store) ? Json(ctx, "true") : Unauthorized(ctx));
            app.MapGet("/serviceinformation", ctx => KeyValid(ctx, store)
                ? Json(ctx, store.Serialize(store.GetServiceInformation()))
                : Unauthorized(ctx));
            app.MapPost("/v2/signin", async ctx =>
            {
                if (!KeyValid(ctx, store))
                {
                    await Unauthorized(ctx);
                    return;
                }
                var form = await ctx.Request.ReadFormAsync();
                var user = store.SignIn(form["username"].ToString(), form["password"].ToString());
                await (user == null ? Unauthorized(ctx) : Json(ctx, store.Serialize(user)));
            });

            foreach (var resource in new[] { "propertytypes", "propertysets", "properties", "codetables", "observationrounds", "sheets", "items", "photos" })
            {
                app.MapGet("/v2/" + resource, ctx => List(ctx, store, user => store.List(resource, user)));
            }
            app.MapGet("/v2/photos/{photoId}", async ctx =>
            {
                if (Caller(ctx, store) == null)
                {
                    await Unauthorized(ctx);
                    return;
                }
                var bytes = store.GetPhotoBytes((string)ctx.Request.RouteValues["photoId"]);
                if (bytes == null)
                {
                    ctx.Response.StatusCode = StatusCodes.Status404NotFound;
                    return;
                }
                ctx.Response.StatusCode = StatusCodes.Status200OK;
                ctx.Response.ContentType = "image/jpeg";
                ctx.Response.ContentLength = bytes.Length;
                await ctx.Response.Body.WriteAsync(bytes, 0, bytes.Length);
            });

            app.MapPost("/v2/items", ctx => Post<PostItemsRequest>(ctx, store, store.PostItems));
            app.MapPost("/v2/propertyvalues", ctx => Post<PostPropertyValuesRequest>(ctx, store, store.PostPropertyValues));
            app.MapPost("/v2/itempropertyphotos", ctx => Post<PostItemPropertyPhotosRequest>(ctx, store, store.PostItemPropertyPhotos));
            app.MapDelete("/v2/sheets/{sheetId}", ctx =>
            {
                var user = Caller(ctx, store);
                if (user == null)
                {
                    return Unauthorized(ctx);
                }
                var sheet = store.MarkSheetFinal(user, (string)ctx.Request.RouteValues["sheetId"]);
                if (sheet == null)
                {
                    ctx.Response.StatusCode = StatusCodes.Status404NotFound;
                    return Task.CompletedTask;
                }
                return Json(ctx, store.Serialize(sheet));
            });

            // The log manager: no API key, no credentials.
            app.MapPost("/logentries", async ctx =>
            {
                var entries = await ReadBody<LogEntry[]>(ctx, store);
                if (entries == null)
                {
                    ctx.Response.StatusCode = StatusCodes.Status400BadRequest;
                    return;
                }
                store.AddLogEntries(entries);
                ctx.Response.StatusCode = StatusCodes.Status200OK;
            });
            // For inspection only; the app never calls it.
            app.MapGet("/logentries", ctx => Json(ctx, store.Serialize(store.GetLogEntries())));
        }

        private static bool KeyValid(HttpContext ctx, ObservationStore store)
        {
            var header = ctx.Request.Headers["X-Api-Key"];
            return store.IsApiKeyValid(header.Count == 1 ? header[0] : null);
        }

        // The user named by the Basic credentials, or null when the API key or the credentials
        // are wrong.
        private static SeedUser Caller(HttpContext ctx, ObservationStore store)
        {
            if (!KeyValid(ctx, store))
            {
                return null;
            }
            var auth = ctx.Request.Headers.Authorization.ToString();
            if (!auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string text;
            try
            {
                text = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return null;
            }
            var colon = text.IndexOf(':');
            return colon < 0 ? null : store.FindUser(text.Substring(0, colon), text.Substring(colon + 1));
        }

        private static Task List(HttpContext ctx, ObservationStore store, Func<SeedUser, object> get)
        {
            var user = Caller(ctx, store);
            return user == null ? Unauthorized(ctx) : Json(ctx, store.Serialize(get(user)));
        }

        private static async Task Post<TRequest>(HttpContext ctx, ObservationStore store, Func<SeedUser, TRequest, object> handle)
            where TRequest : class
        {
            var user = Caller(ctx, store);
            if (user == null)
            {
                await Unauthorized(ctx);
                return;
            }
            var request = await ReadBody<TRequest>(ctx, store);
            if (request == null)
            {
                ctx.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }
            await Json(ctx, store.Serialize(handle(user, request)));
        }

        private static async Task<T> ReadBody<T>(HttpContext ctx, ObservationStore store) where T : class
        {
            using (var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8))
            {
                var body = await reader.ReadToEndAsync();
                try
                {
                    return JsonConvert.DeserializeObject<T>(body, store.JsonSettings);
                }
                catch (JsonException ex)
                {
                    ctx.RequestServices.GetRequiredService<ILoggerFactory>().CreateLogger("ObservationApiServer")
                        .LogWarning("Unreadable {Path} body: {Message}", ctx.Request.Path, ex.Message);
                    return null;
                }
            }
        }

        private static Task Json(HttpContext ctx, string json)
        {
            ctx.Response.StatusCode = StatusCodes.Status200OK;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            return ctx.Response.WriteAsync(json, Encoding.UTF8);
        }

        // 401 with an empty body: sign-in reads the body, and an empty one means "no user".
        private static Task Unauthorized(HttpContext ctx)
        {
            ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
            ctx.Response.Headers["WWW-Authenticate"] = "Basic realm=\"ObservationApi\"";
            return Task.CompletedTask;
        }
    }
}
