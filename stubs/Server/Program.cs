// Replacement of the app's backend (not the real one), on the framework's own web server: the
// endpoints the app's client classes call. Options: --urls http://127.0.0.1:<port> (default port
// 5080), --data <folder> (default: "data" beside the program), --test-payments true (tests only:
// enables POST /test/payments, through which a test pays for a product).
// Requests on behalf of a user carry "Authorization: Basic base64(email:password)".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace StandInServer
{
    public static class ServerApp
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            if (builder.Configuration["urls"] == null)
            {
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            }
            var store = new DataStore(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data"),
                Path.Combine(AppContext.BaseDirectory, "Shipped"));
            var app = builder.Build();
            mapSync(app, store);
            mapCatalogue(app, store);
            mapFilesAndSharing(app, store);
            mapAccounts(app, store);
            mapBilling(app, store, builder.Configuration["test-payments"] == "true");
            return app;
        }

        /// <summary>The signed-in account of the request (Basic credentials), or null.</summary>
        private static Account user(HttpRequest request, DataStore store)
        {
            var header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return null;
            var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Split(':', 2);
            return credentials.Length == 2 ? store.FindAccount(credentials[0], credentials[1]) : null;
        }

        private static IResult asUser(HttpRequest request, DataStore store, Func<Account, IResult> work)
        {
            return store.Locked(() =>
            {
                var account = user(request, store);
                return account == null ? Results.Unauthorized() : work(account);
            });
        }

        private static void mapSync(WebApplication app, DataStore store)
        {
            app.MapGet("/sync/changes", (HttpRequest request, Guid after) =>
                asUser(request, store, account => Results.Ok(store.LogsAfter(account.UserId, after).Count > 0)));
            app.MapGet("/sync/logs", (HttpRequest request, Guid after) =>
                asUser(request, store, account => Results.Ok(new { ServerTime = DateTime.UtcNow, Logs = store.LogsAfter(account.UserId, after) })));
            // 409 when another device uploaded since the log the upload is based on.
            app.MapPost("/sync/logs", (HttpRequest request, Guid after, List<SyncLog> logs) =>
                asUser(request, store, account => store.AppendLogs(account.UserId, after, logs) ? Results.Ok() : Results.Conflict()));
        }

        private static void mapCatalogue(WebApplication app, DataStore store)
        {
            app.MapGet("/shop/articles", () => store.Locked(() =>
            {
                var catalogue = store.Read<Catalogue>("catalogue.json");
                return Results.Ok(catalogue.DrillStore.Select(uid => catalogue.Articles.First(a => a.Uid == uid).Summary()));
            }));
            // Each item is either { article } or { group } (with its articles).
            app.MapGet("/organisations/{uid}/articles", (long uid) => store.Locked(() =>
            {
                var catalogue = store.Read<Catalogue>("catalogue.json");
                var organisation = catalogue.Organisations.FirstOrDefault(o => o.Uid == uid);
                if (organisation == null) return Results.NotFound();
                Func<long, object> summary = articleUid => catalogue.Articles.First(a => a.Uid == articleUid).Summary();
                return Results.Ok(organisation.Articles.Select(articleUid => (object)new { Article = summary(articleUid) })
                    .Concat(organisation.Groups.Select(g => new { Group = new { g.Uid, g.Name, Articles = g.Articles.Select(summary) } })));
            }));
            app.MapGet("/articles/{uid}", (long uid) => store.Locked(() =>
            {
                var article = store.Read<Catalogue>("catalogue.json").Articles.FirstOrDefault(a => a.Uid == uid);
                return article == null ? Results.NotFound() : Results.Ok(article);
            }));
            // The scene's media is uploaded to /files/{scene id} on its own.
            app.MapPost("/articles/{uid}/scenes", (HttpRequest request, long uid, CatalogueScene scene) =>
                asUser(request, store, account =>
                {
                    var catalogue = store.Read<Catalogue>("catalogue.json");
                    var article = catalogue.Articles.FirstOrDefault(a => a.Uid == uid);
                    if (article == null) return Results.NotFound();
                    article.Scenes.RemoveAll(s => s.Id == scene.Id);
                    article.Scenes.Add(scene);
                    article.LastUpdated = DateTime.UtcNow;
                    store.Write("catalogue.json", catalogue);
                    return Results.Ok();
                }));
        }

        private static void mapFilesAndSharing(WebApplication app, DataStore store)
        {
            app.MapGet("/files/{id}", (Guid id, HttpResponse response) =>
            {
                var path = store.FilePath(id);
                if (!File.Exists(path)) return Results.NotFound();
                response.Headers["File-Size"] = new FileInfo(path).Length.ToString();
                return Results.File(path, "application/octet-stream");
            });
            app.MapPost("/files/{id}", async (Guid id, HttpRequest request) =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(store.FilePath(id)));
                using (var file = File.Create(store.FilePath(id)))
                {
                    await request.Body.CopyToAsync(file);
                }
                return Results.Ok();
            });
            // The body is the shared file (a scene's media or a package archive); the answer is its id.
            app.MapPost("/shares", async (HttpRequest request, string recipient, string fileName, int fileType) =>
            {
                var id = Guid.NewGuid();
                var content = new MemoryStream();
                await request.Body.CopyToAsync(content);
                return asUser(request, store, account =>
                {
                    var recipientAccount = store.FindAccount(recipient);
                    if (recipientAccount == null) return Results.NotFound();
                    File.WriteAllBytes(store.FilePath(id), content.ToArray());
                    var shares = store.Read<List<SharedFile>>("shares.json");
                    shares.Add(new SharedFile { Id = id, FileName = fileName, FileType = fileType, SenderUserId = account.UserId, RecipientUserId = recipientAccount.UserId });
                    store.Write("shares.json", shares);
                    return Results.Ok(id);
                });
            });
            app.MapGet("/shares", (HttpRequest request) => asUser(request, store, account =>
                Results.Ok(store.Read<List<SharedFile>>("shares.json").Where(s => s.RecipientUserId == account.UserId)
                    .Select(s => new { s.Id, s.FileName, s.FileType }))));
            app.MapDelete("/shares/{id}", (HttpRequest request, Guid id) => asUser(request, store, account =>
            {
                var shares = store.Read<List<SharedFile>>("shares.json");
                if (shares.RemoveAll(s => s.Id == id && s.RecipientUserId == account.UserId) == 0) return Results.NotFound();
                store.Write("shares.json", shares);
                File.Delete(store.FilePath(id));
                return Results.Ok();
            }));
        }

        /// <summary>
        /// The sign-in stand-in: accounts of accounts.json; none is given a licence (a coach's expiry
        /// date is in the past). A missing or empty password, or a player's account asked for by the
        /// coach edition (IsCoach), is refused like a wrong password.
        /// </summary>
        private static void mapAccounts(WebApplication app, DataStore store)
        {
            app.MapPost("/accounts/verify", (Credentials credentials) => store.Locked(() =>
            {
                var account = store.FindAccount(credentials.Email, credentials.Password);
                return account == null || (credentials.IsCoach && account.UserRight == "Player") ? Results.Unauthorized() : Results.Ok(account.Data());
            }));
            // The coach edition (IsCoach) registers a coach account, whose licence expires as it
            // starts; the mobile edition a player account.
            app.MapPost("/accounts", (Credentials credentials) => store.Locked(() =>
            {
                if (string.IsNullOrEmpty(credentials.Email) || string.IsNullOrEmpty(credentials.Password)) return Results.BadRequest();
                if (store.FindAccount(credentials.Email) != null) return Results.Conflict();
                var accounts = store.Read<List<Account>>("accounts.json");
                var account = new Account
                {
                    UserId = accounts.Select(a => a.UserId).DefaultIfEmpty(0).Max() + 1,
                    Email = credentials.Email,
                    Password = credentials.Password,
                    UserRight = credentials.IsCoach ? "ExpiredCoach" : "Player",
                    ApplicationType = credentials.IsCoach ? "Coach" : "Player",
                    ExpirationDate = credentials.IsCoach ? DateTime.Now : (DateTime?)null
                };
                accounts.Add(account);
                store.Write("accounts.json", accounts);
                return Results.Ok(account.Data());
            }));
            // Nothing is sent: the stand-in only says whether the account exists.
            app.MapPost("/accounts/reset-password", (Credentials credentials) => store.Locked(() =>
                store.FindAccount(credentials.Email) == null ? Results.NotFound() : Results.Ok()));
            app.MapPost("/accounts/change-password", (Credentials credentials) => store.Locked(() =>
            {
                var accounts = store.Read<List<Account>>("accounts.json");
                var account = accounts.FirstOrDefault(a => string.Equals(a.Email, credentials.Email, StringComparison.OrdinalIgnoreCase) && a.Password == credentials.Password);
                if (account == null) return Results.Unauthorized();
                if (string.IsNullOrEmpty(credentials.NewPassword)) return Results.BadRequest();
                account.Password = credentials.NewPassword;
                store.Write("accounts.json", accounts);
                return Results.Ok();
            }));
        }

        /// <summary>
        /// The billing stand-in behind the purchase confirmations: 402 (unpaid) unless a payment for
        /// the product is known; the first confirmation of a payment answers 200, later ones 409
        /// (the transaction already exists). Products are "package.{uid}" and "subscription".
        /// </summary>
        private static void mapBilling(WebApplication app, DataStore store, bool testPayments)
        {
            Func<HttpRequest, Func<Catalogue, string>, IResult> confirm = (request, product) => asUser(request, store, account =>
            {
                var productId = product(store.Read<Catalogue>("catalogue.json"));
                if (productId == null) return Results.NotFound();
                var payments = store.Read<List<Payment>>("payments.json");
                var mine = payments.Where(p => p.UserId == account.UserId && p.Product == productId).ToList();
                var unclaimed = mine.FirstOrDefault(p => !p.Claimed);
                if (unclaimed == null) return Results.StatusCode(mine.Count == 0 ? StatusCodes.Status402PaymentRequired : StatusCodes.Status409Conflict);
                unclaimed.Claimed = true;
                store.Write("payments.json", payments);
                return Results.Ok();
            });
            Func<Catalogue, Func<CatalogueArticle, bool>, string> package = (catalogue, match) =>
                catalogue.Articles.Where(match).Select(a => "package." + a.Uid).FirstOrDefault();

            app.MapPost("/purchases/playstore/package", (HttpRequest request, StorePurchase purchase) =>
                confirm(request, catalogue => package(catalogue, a => a.GoogleId != null && a.GoogleId == purchase.ProductId)));
            app.MapPost("/purchases/appstore/package", (HttpRequest request, StorePurchase purchase) =>
                confirm(request, catalogue => package(catalogue, a => a.AppleId != null && a.AppleId == purchase.StoreSpecificId)));
            app.MapPost("/purchases/playstore/subscription", (HttpRequest request, StorePurchase purchase) => confirm(request, catalogue => "subscription"));
            app.MapPost("/purchases/appstore/subscription", (HttpRequest request, StorePurchase purchase) => confirm(request, catalogue => "subscription"));
            if (testPayments)
            {
                app.MapPost("/test/payments", (TestPayment payment) => store.Locked(() =>
                {
                    var account = store.FindAccount(payment.Email);
                    if (account == null) return Results.NotFound();
                    var payments = store.Read<List<Payment>>("payments.json");
                    payments.Add(new Payment { UserId = account.UserId, Product = payment.Product });
                    store.Write("payments.json", payments);
                    return Results.Ok();
                }));
            }
        }

        public class Credentials
        {
            public string Email { get; set; }
            public string Password { get; set; }
            public string NewPassword { get; set; }
            public bool IsCoach { get; set; }
        }

        public class StorePurchase
        {
            public string PurchaseToken { get; set; }
            public string PackageName { get; set; }
            public string ProductId { get; set; }
            public string Receipt { get; set; }
            public string StoreSpecificId { get; set; }
        }

        public class TestPayment
        {
            public string Email { get; set; }
            public string Product { get; set; }
        }
    }
}
