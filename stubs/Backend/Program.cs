// Part of the stand-in for the vendor's servers (login, licence, usergroup settings, password reset) and the
// customer's backend (RestAPI and WebAPI v2): one web server answering every route by its path alone, so the
// vendor's fixed host names can be pointed at it.
//   dotnet run --project stubs/Backend -- --urls http://127.0.0.1:5080 [--data <working folder>] [--seed <seed folder>] [--session-minutes N]
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            builder.WebHost.ConfigureKestrel(options => options.Limits.MaxRequestBodySize = 256L * 1024 * 1024);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

            DataStore store;
            try
            {
                store = DataStore.Open(builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed"), builder.Configuration["data"]);
            }
            catch (Exception e) when (e is InvalidOperationException || e is IOException || e is InvalidDataException || e is JsonException)
            {
                Console.Error.WriteLine("Backend: " + e.Message);
                return 1;
            }
            var minutes = int.TryParse(builder.Configuration["session-minutes"], out var m) && m > 0 ? m : Math.Max(1, store.Server.SessionMinutes);
            Console.WriteLine($"Backend: data in {store.Root}; sessions expire after {minutes} min without use.");

            var vendor = new VendorApi(store);
            var rest = new RestApi(store, TimeSpan.FromMinutes(minutes));
            var web = new WebApi(store);

            var app = builder.Build();
            if (builder.Configuration["data"] == null)
            {
                // The fresh temp working folder lives only as long as this server.
                app.Lifetime.ApplicationStopped.Register(() =>
                {
                    try
                    {
                        Directory.Delete(store.Root, true);
                    }
                    catch (IOException)
                    {
                    }
                });
            }
            app.Use(async (context, next) =>
            {
                await next();
                // Credentials travel in the query string, so only the path and the called function are logged.
                var query = context.Request.Query;
                var what = (string)query["sFunctionName"] ?? (query.ContainsKey("OS") ? "handshake" : (string)query["Action"]);
                Console.WriteLine($"{DateTime.Now:HH:mm:ss} {context.Request.Method} {context.Request.Path}{(string.IsNullOrEmpty(what) ? "" : " " + what)} -> {context.Response.StatusCode}");
            });
            app.MapPost("/authentication/login", vendor.LoginAsync);
            app.MapPost("/authentication/PWResetRequest", vendor.PasswordResetAsync);
            app.MapGet("/Settings/Setting/{**spec}", vendor.Usergroup);
            app.MapGet("/workspace/{adrNr}/{guid}/Licenseinfos", vendor.License);
            app.MapGet("/webapi/version", vendor.Version);
            app.MapGet("/RestAPI", rest.GetAsync);
            app.MapPost("/RestAPI", rest.PostAsync);
            app.MapGet("/webapi/v2/default", web.Get);
            app.MapPost("/webapi/v2/default", web.PostAsync);
            app.Run();
            return 0;
        }
    }

    /// <summary>Reading request bodies and writing JSON answers.</summary>
    public static class Reply
    {
        public static Task JsonAsync(HttpContext context, JToken value, int status = 200)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            return context.Response.WriteAsync(value.ToString(Formatting.None), Encoding.UTF8);
        }

        /// <summary>The body as a JSON object (dates left as text), or null if it is not one.</summary>
        public static async Task<JObject> ReadJsonObjectAsync(HttpRequest request)
        {
            try
            {
                using (var reader = new StreamReader(request.Body, Encoding.UTF8))
                using (var json = new JsonTextReader(new StringReader(await reader.ReadToEndAsync())) { DateParseHandling = DateParseHandling.None })
                    return JToken.ReadFrom(json) as JObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>A property's value as text, its name matched ignoring case; null when absent or null.</summary>
        public static string Value(JObject json, string name)
        {
            var token = json.GetValue(name, StringComparison.OrdinalIgnoreCase);
            if (token == null || token.Type == JTokenType.Null)
                return null;
            return token.Type == JTokenType.Boolean ? ((bool)token ? "true" : "false") : token.ToString();
        }
    }
}
