// The non-cloud hosts: sign-in (tokens, code pairs, profile, web-site cookies, sign-out), documents (settings, kill switch, service status, updates,
// release notes, notifications, feedback campaign, outage), telemetry uploads and experiments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;

namespace LocalServer
{
    public static class Others
    {
        public static void Map(WebApplication app, string dataDir, Tokens tokens)
        {
            // Sign-in: any account (the password grant's username, else Tokens.DefaultAccount). A
            // refresh token, sign-in code or device code must be one handed out here; a code is good once.
            app.MapPost("/auth/token", async (HttpContext ctx) =>
            {
                var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
                string Field(string name) => form?[name].FirstOrDefault();
                var grant = Field("grant_type");
                var given = grant switch
                {
                    "refresh_token" => Field("refresh_token"),
                    "authorization_code" => Field("code"),
                    "device_code" => Field("private_code"),
                    "access_token" => Field("access_token"),
                    _ => null
                };
                var found = tokens.Find(given);
                if(found == null && grant is "refresh_token" or "authorization_code" or "device_code" or "access_token")
                    return Results.Json(new { error = "invalid_grant", error_description = "unknown or expired " + grant }, statusCode: 400);
                // For the password grant the username is taken as the account with no password
                // check at all, whereas OAuth 2.0 requires the server to validate the resource
                // owner's credentials before it issues tokens.
                var account = found?.Account ?? Field("username");
                if(grant == "refresh_token")
                    return Results.Json(new { access_token = tokens.Issue("Atza|", account, found.Value.Registration), token_type = "bearer", expires_in = 3600 });
                if(grant is "authorization_code" or "device_code")
                    tokens.Forget(found.Value.Registration);
                var refresh = tokens.Issue("Atzr|", account);
                return Results.Json(new { access_token = tokens.Issue("Atza|", account, refresh), refresh_token = refresh, token_type = "bearer", expires_in = 3600 });
            });
            app.MapPost("/auth/auth/create/codepair", () =>
            {
                var code = tokens.Issue("code-");
                return Results.Json(new { code_pair = new { public_code = code[^6..].ToUpperInvariant(), private_code = code } });
            });
            // Signing the device out forgets every token of its registration.
            app.MapPost("/auth/auth/deregister", (HttpContext ctx) =>
            {
                var found = tokens.Find(Tokens.Of(ctx.Request));
                if(found == null)
                    return Unauthorized();
                tokens.Forget(found.Value.Registration);
                return Results.Json(new { });
            });
            app.MapGet("/auth/user/profile", (HttpContext ctx) =>
            {
                var found = tokens.Find(Tokens.Of(ctx.Request));
                if(found == null)
                    return Unauthorized();
                var account = found.Value.Account;
                return Results.Json(new
                {
                    user_id = "amzn1.account." + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(account)))[..26],
                    email = account,
                    name = account.Split('@')[0],
                    postal_code = "",
                    mobile_number = ""
                });
            });
            // The web-site cookies for a refresh token: a session id and an access token of its registration.
            app.MapPost("/auth/ap/exchangetoken/cookies", async (HttpContext ctx) =>
            {
                var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
                var found = tokens.Find(form?["source_token"].FirstOrDefault());
                if(found == null)
                    return Results.Json(new { error = "invalid_grant", error_description = "unknown source_token" }, statusCode: 400);
                var host = (string)ctx.Items["host"];
                var domain = "." + host[(host.IndexOf('.') + 1)..];
                var expires = DateTime.UtcNow.AddYears(1);
                var cookies = new[]
                {
                    new { Name = "session-id", Value = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(10)), Path = "/", Domain = domain, HttpOnly = false, Secure = true, Expires = expires },
                    new { Name = "at-main", Value = tokens.Issue("Atza|", found.Value.Account, found.Value.Registration), Path = "/", Domain = domain, HttpOnly = true, Secure = true, Expires = expires }
                };
                return Results.Json(new { response = new { tokens = new { cookies } } });
            });
            app.MapGet("/auth/{**rest}", (HttpContext ctx, string rest) =>
            {
                if(!rest.Contains("signin"))
                {
                    return Results.NotFound();
                }
                // A fresh sign-in code is issued on every request to this page without the user
                // entering any credentials, unlike a real sign-in page, which makes the user
                // authenticate before it hands out a code.
                var code = tokens.Issue("code-");
                string returnTo = ctx.Request.Query["openid.return_to"];
                var target = WebUtility.HtmlEncode(returnTo + (returnTo?.Contains('?') == true ? "&" : "?") + "openid.oa2.authorization_code=" + Uri.EscapeDataString(code));
                var link = string.IsNullOrEmpty(returnTo)
                    ? code
                    : $"<a id=\"continue\" href=\"{target}\">Continue</a>";
                // With a return address the page goes on by itself (as for an account already signed in).
                var refresh = string.IsNullOrEmpty(returnTo) ? "" : $"<meta http-equiv=\"refresh\" content=\"0;url={target}\">";
                return Results.Content($"<html><head>{refresh}</head><body><h1>Sign in</h1><p>Any account is accepted.</p><p>{link}</p></body></html>", "text/html");
            });

            // Documents: DATA/docs/HOST/PATH, or 404 (what every client here reads as "nothing").
            var types = new FileExtensionContentTypeProvider();
            app.MapGet("/docs/{**rest}", (HttpContext ctx, string rest) =>
            {
                var file = SafePath(dataDir, "docs", (string)ctx.Items["host"], rest);
                if(file == null || !File.Exists(file))
                {
                    return Results.NotFound();
                }
                return Results.File(file, types.TryGetContentType(file, out var type) ? type : "application/json");
            });

            // Telemetry, logs, metrics, crash reports, feedback: written as received.
            app.MapMethods("/docs/{**rest}", new[] { "POST", "PUT" }, async (HttpContext ctx, string rest) =>
            {
                await Record(ctx, dataDir, rest);
                return Results.Json(new { });
            });

            // Experiments: treatments from DATA/weblab/assignments.json ({"NAME": "T1"}), else "C".
            app.MapMethods("/weblab/{**rest}", new[] { "GET", "POST" }, async (HttpContext ctx, string rest) =>
            {
                if(rest.Contains("trigger"))
                {
                    await Record(ctx, dataDir, "triggers");
                    return Results.NoContent();
                }
                var names = new List<string>(ctx.Request.Query["weblab"].Concat(ctx.Request.Query["weblabs"])
                    .SelectMany(v => v.Split(',', StringSplitOptions.RemoveEmptyEntries)));
                if(ctx.Request.ContentLength > 0 || ctx.Request.Method == "POST")
                {
                    var body = await JsonNode.ParseAsync(ctx.Request.Body).ContinueWith(t => t.IsFaulted ? null : t.Result);
                    var list = body?["weblabs"] as JsonArray;
                    names.AddRange(list?.Select(n => (string)n) ?? Enumerable.Empty<string>());
                }
                var file = Path.Combine(dataDir, "weblab", "assignments.json");
                var set = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) as JsonObject : null;
                var assignments = names.Distinct().ToDictionary(n => n, n => new
                {
                    Treatment = set?[n]?.GetValue<string>() ?? "C",
                    AllocationVersion = "1",
                    MayTrigger = true,
                    WeblabAllocationHashToken = ""
                });
                return Results.Json(new { Assignments = assignments, InvalidWeblabs = new Dictionary<string, string>() },
                    new JsonSerializerOptions());
            });
        }

        private static IResult Unauthorized() => Results.Json(new { error = "invalid_token" }, statusCode: 401);

        /// <summary>Writes the request body (a request without one: its query, such as a trigger's experiment and treatment) to DATA/received/HOST/PATH/TIME-N.EXT.</summary>
        private static async Task Record(HttpContext ctx, string dataDir, string rest)
        {
            var dir = SafePath(dataDir, "received", (string)ctx.Items["host"], rest) ?? Path.Combine(dataDir, "received");
            Directory.CreateDirectory(dir);
            var ext = ctx.Request.ContentType?.Contains("json") == true ? ".json" : ".bin";
            var file = Path.Combine(dir, DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff") + "-" + Guid.NewGuid().ToString("N")[..6] + ext);
            await using var output = File.Create(file);
            await ctx.Request.Body.CopyToAsync(output);
            if (output.Length == 0)
            {
                await output.WriteAsync(Encoding.UTF8.GetBytes(ctx.Request.QueryString.Value ?? ""));
            }
        }

        /// <summary>DATA/area/host/rest, or null when the path would leave that folder.</summary>
        private static string SafePath(string dataDir, string area, string host, string rest)
        {
            var root = Path.GetFullPath(Path.Combine(dataDir, area));
            var full = Path.GetFullPath(Path.Combine(root, host, rest ?? ""));
            return full.StartsWith(root + Path.DirectorySeparatorChar) ? full : null;
        }
    }
}
