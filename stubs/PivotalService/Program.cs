// Stands in for the PivotalService REST service (WCF WebHttp, PivotalService.svc) that GalriVel.ServiceHandler calls.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PivotalService
{
    public static class Server
    {
        public const string Root = "/PivotalService/PivotalService.svc/secure";

        // Start: dotnet run --project stubs/PivotalService -- --port 5000 (or --urls http://127.0.0.1:5000)
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            int at = Array.IndexOf(args, "--port");
            string port = at >= 0 && at + 1 < args.Length ? args[at + 1] : null;
            if (port != null || builder.Configuration["urls"] == null)
                builder.WebHost.UseUrls("http://127.0.0.1:" + (port ?? "5000"));
            builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
            var app = builder.Build();
            var store = new Store(app.Logger);
            app.MapMethods(Root + "/{**path}", new[] { "GET", "POST" }, (HttpContext ctx) => Handle(store, ctx));
            // The pictures that setProfilePicture and groups/setPicture stored, by the name they returned ("<guid>.jpg").
            app.MapGet("/PivotalService/pictures/{name}", (string name) => store.PictureBytes(Path.GetFileNameWithoutExtension(name)) is byte[] p ? Results.File(p, "image/jpeg") : Results.NotFound());
            app.Lifetime.ApplicationStarted.Register(() => app.Logger.LogInformation("Listening on {Urls}{Root}/", string.Join(" ", app.Urls), Root));
            return app;
        }

        static async Task Handle(Store store, HttpContext ctx)
        {
            // Paths are matched without regard to case, empty segments ("secure//users") dropped.
            string[] segs = ctx.Request.Path.Value.Substring(Root.Length).Split('/', StringSplitOptions.RemoveEmptyEntries);
            JObject body = new JObject();
            if (ctx.Request.Method == "POST")
            {
                string text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
                // Dates stay the strings the client sent.
                if (text.Trim().Length > 0)
                    body = JObject.Load(new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None });
            }
            int status = 200;
            string reply;
            try
            {
                var (key, value) = store.Call(ctx.Request.Method, segs, body);
                reply = key == null ? "{}" : new JObject { [key] = value == null ? JValue.CreateNull() : JToken.FromObject(value) }.ToString(Formatting.None);
            }
            catch (Fault f)
            {
                status = f.Status;
                reply = f.Message;
            }
            catch (Exception e) when (e is FormatException || e is JsonException || e is InvalidCastException || e is ArgumentException)
            {
                status = 400;
                reply = "Bad request: " + e.Message;
            }
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = status == 200 ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
            await ctx.Response.WriteAsync(reply);
        }
    }

    /// <summary>A refused call: the status code and the text the client reads.</summary>
    public class Fault : Exception
    {
        public int Status;

        public Fault(int status, string message) : base(message)
        {
            Status = status;
        }
    }
}
