// A stand-in for the microblogging service's API server, not the service itself: a small in-memory
// replacement that answers the routes BlipNet's BlipService requests, so the library, its tests and the
// README's example can run on this machine.
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Routing.Patterns;

namespace BlipApi;

public static class Program
{
    public static void Main(string[] args) => Create(args).Run();

    /// <summary>Builds the server; `--urls` says where it listens, `--seed FILE` names the seed updates.</summary>
    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.Create(args);
        new Stub(app);
        return app;
    }
}

class Fail(int code) : Exception
{
    public int Code { get; } = code;
}

record User(int Id, string Login)
{
    public string? Password { get; set; }
}

record Media(int Id, string Url);

record Picture(int Id, string Url, int Update, bool Private);

record Shortlink(int Id, string CreatedAt, int HitCount, string OriginalLink, string Shortcode);

record Subscription(string Tracking, string Tracked, string Transport);

record Seed(string Type, string User, string? Recipient, string Body, string? Recording, string? Movie);

class Update
{
    public int Id;
    public DateTime CreatedAt = DateTime.Now;
    public string Type = "", User = "", Body = "", Transport = "";
    public string? Recipient;
    public Media? Recording, Movie;
}

class Stub
{
    static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };
    static readonly string[] Transports = { "www", "im", "api" };

    readonly WebApplication app;
    readonly Dictionary<string, User> users = new();
    readonly List<Update> updates = new();
    readonly List<Picture> pictures = new();
    readonly List<byte[]> files = new();
    readonly List<Shortlink> shortlinks = new();
    readonly List<Subscription> subscriptions = new();
    readonly Dictionary<string, Media> avatars = new(), backgrounds = new();
    readonly Dictionary<string, int> sequences = new();

    public Stub(WebApplication app)
    {
        this.app = app;
        var gate = new SemaphoreSlim(1);
        app.Use(async (c, next) =>
        {
            await gate.WaitAsync();
            try
            {
                Identify(c);
                // Paths are case-sensitive: each literal segment must match the route as written.
                if (c.GetEndpoint() is RouteEndpoint route && route.RoutePattern.PathSegments.Zip(c.Request.Path.Value!.Split('/', StringSplitOptions.RemoveEmptyEntries))
                    .Any(p => p.First.Parts is [RoutePatternLiteralPart literal] && literal.Content != p.Second))
                    throw new Fail(404);
                await next();
            }
            catch (Fail f)
            {
                c.Response.StatusCode = f.Code;
            }
            finally
            {
                gate.Release();
            }
        });

        Kind("statuses", "Status", "status", "{id:int}/since", "{id:int}/all_since");
        Kind("updates", null, "update", "{id:int}/since", "{id:int}/all_since");
        Kind("directed_messages", "DirectedMessage", "directed_message", "{id:int}/since", "{id:int}/all_since");
        Kind("private_messages", "PrivateMessage", "private_message", "since/{id:int}", null);
        Kind("notices", "Notice", null, "since/{id:int}", "{id:int}/all");
        app.MapGet("/tags/{tag}", (HttpContext c, string tag) => Messages(c, Tagged(tag)));
        app.MapGet("/tags/{tag}/since/{id:int}", (HttpContext c, string tag, int id) => Messages(c, Tagged(tag), id));
        app.MapGet("/bliposphere", (HttpContext c) => Messages(c, u => u.Type == "Status"));

        app.MapGet("/users/{login}", (string login) =>
        {
            var user = Known(login);
            var status = updates.LastOrDefault(u => u.User == login && u.Type == "Status");
            return Results.Json(new
            {
                id = user.Id,
                login,
                avatar_path = avatars.ContainsKey(login) ? $"/users/{login}/avatar" : null,
                background_path = backgrounds.ContainsKey(login) ? $"/users/{login}/background" : null,
                current_status_path = status == null ? null : $"/statuses/{status.Id}",
            }, Options);
        });
        Image("avatar", avatars);
        Image("background", backgrounds);

        app.MapGet("/updates/{id:int}/pictures", (HttpContext c, int id) =>
        {
            var update = Find(c, id, _ => true);
            return Pictures(c, pictures.Where(p => p.Update == update.Id));
        });
        app.MapGet("/updates/{id:int}/recording", (HttpContext c, int id) => Results.Json(Find(c, id, _ => true).Recording ?? throw new Fail(404), Options));
        app.MapGet("/updates/{id:int}/movie", (HttpContext c, int id) => Results.Json(Find(c, id, _ => true).Movie ?? throw new Fail(404), Options));
        app.MapGet("/pictures/all", (HttpContext c) => Pictures(c, pictures.Where(p => !p.Private)));
        app.MapGet("/pictures/{id:int}/all_since", (HttpContext c, int id) => Pictures(c, pictures.Where(p => !p.Private), id));
        app.MapGet("/shortlinks/all", (HttpContext c) => Page(c, shortlinks, s => s.Id, s => s, 0));
        app.MapGet("/shortlinks/{id:int}/all_since", (HttpContext c, int id) => Page(c, shortlinks, s => s.Id, s => s, id));

        app.MapGet("/dashboard", (HttpContext c) => Messages(c, Dashboard(Caller(c), true)));
        app.MapGet("/dashboard/since/{id:int}", (HttpContext c, int id) => Messages(c, Dashboard(Caller(c), true), id));
        app.MapGet("/users/{login}/dashboard", (HttpContext c, string login) => Messages(c, Dashboard(Known(login).Login, false)));
        app.MapGet("/users/{login}/dashboard/since/{id:int}", (HttpContext c, string login, int id) => Messages(c, Dashboard(Known(login).Login, false), id));

        var lists = new (string Suffix, Func<Subscription, string, bool> Holds)[]
        {
            ("", (s, who) => s.Tracking == who || s.Tracked == who), ("/from", (s, who) => s.Tracking == who), ("/to", (s, who) => s.Tracked == who),
        };
        foreach (var (path, login) in new[] { ("/subscriptions", (Func<HttpContext, string>)Caller), ("/users/{login}/subscriptions", c => Known((string)c.Request.RouteValues["login"]!).Login) })
            foreach (var (suffix, holds) in lists)
                app.MapGet(path + suffix, (HttpContext c) =>
                {
                    var who = login(c);
                    return Subscriptions(s => holds(s, who));
                });
        // PUT replaces the caller's subscriptions to {login} with the chosen transports; DELETE chooses none.
        app.MapMethods("/subscriptions/{login}", new[] { "PUT", "DELETE" }, (HttpContext c, string login) =>
        {
            var me = Caller(c);
            var tracked = Known(login).Login;
            subscriptions.RemoveAll(s => s.Tracking == me && s.Tracked == tracked);
            foreach (var transport in new[] { "www", "im" })
                if (c.Request.Query[$"subscription[{transport}]"] == "1")
                    subscriptions.Add(new Subscription(me, tracked, transport));
            return Results.NoContent();
        });

        app.MapGet("/uploads/{n:int}", (int n) => n < files.Count ? Results.Bytes(files[n], "image/jpeg") : throw new Fail(404));

        if (app.Configuration["seed"] is string seed)
            foreach (var s in JsonSerializer.Deserialize<Seed[]>(File.ReadAllText(seed), Options)!)
            {
                var update = Add(s.Type, s.User, s.Recipient, s.Body, "www");
                update.Recording = s.Recording == null ? null : new Media(Next("recording"), s.Recording);
                update.Movie = s.Movie == null ? null : new Media(Next("movie"), s.Movie);
            }
    }

    /// <summary>The routes of one kind of update; a null type means updates of every kind.</summary>
    void Kind(string kind, string? type, string? field, string ownSince, string? allSince)
    {
        bool Of(Update u) => type == null || u.Type == type;
        Func<Update, bool> Own(HttpContext c)
        {
            var me = Caller(c);
            return u => Of(u) && Touches(u, me);
        }
        app.MapGet($"/{kind}", (HttpContext c) => Messages(c, Own(c)));
        app.MapGet($"/{kind}/{ownSince}", (HttpContext c, int id) => Messages(c, Own(c), id));
        app.MapGet($"/{kind}/{{id:int}}", (HttpContext c, int id) => Results.Json(Json(Find(c, id, Of)), Options));
        if (allSince != null)
        {
            Func<Update, bool> everyone = u => Of(u) && Sees(u, null);
            Func<Update, bool> OfUser(string login)
            {
                var who = Known(login).Login;
                return u => everyone(u) && Touches(u, who);
            }
            app.MapGet($"/{kind}/all", (HttpContext c) => Messages(c, everyone));
            app.MapGet($"/{kind}/{allSince}", (HttpContext c, int id) => Messages(c, everyone, id));
            app.MapGet($"/users/{{login}}/{kind}", (HttpContext c, string login) => Messages(c, OfUser(login)));
            app.MapGet($"/users/{{login}}/{kind}/{{id:int}}/since", (HttpContext c, string login, int id) => Messages(c, OfUser(login), id));
        }
        if (field == null)
            return;
        app.MapPost($"/{kind}", async (HttpContext c) =>
        {
            var me = Caller(c);
            var form = await c.Request.ReadFormAsync();
            string body = form[$"{field}[body]"].ToString(), recipient = form[$"{field}[recipient]"].ToString();
            bool addressed = type is "DirectedMessage" or "PrivateMessage";
            if (body == "" || addressed && !users.ContainsKey(recipient))
                throw new Fail(422);
            var update = Add(type ?? "Status", me, addressed ? recipient : null, body, "api");
            foreach (Match link in Regex.Matches(body, @"https?://\S+"))
                shortlinks.Add(new Shortlink(Next("shortlink"), Date(DateTime.Now), 0, link.Value, Guid.NewGuid().ToString("N")[..8]));
            if (form.Files[$"{field}[picture]"] is { } file)
                pictures.Add(new Picture(Next("picture"), await Store(c, file), update.Id, type == "PrivateMessage"));
            return Results.Json(Json(update), Options, statusCode: 201);
        });
        app.MapDelete($"/{kind}/{{id:int}}", (HttpContext c, int id) =>
        {
            var update = Find(c, id, Of);
            if (update.User != Caller(c))
                throw new Fail(403);
            updates.Remove(update);
            pictures.RemoveAll(p => p.Update == id);
            return Results.NoContent();
        });
    }

    /// <summary>An avatar or a background: one image a user, read by anyone, set and removed by its owner.</summary>
    void Image(string kind, Dictionary<string, Media> images)
    {
        app.MapGet($"/users/{{login}}/{kind}", (string login) => Results.Json(images.GetValueOrDefault(Known(login).Login) ?? throw new Fail(404), Options));
        app.MapPost($"/{kind}", async (HttpContext c) =>
        {
            var me = Caller(c);
            var file = (await c.Request.ReadFormAsync()).Files[$"{kind}[file]"] ?? throw new Fail(422);
            images[me] = new Media(Next(kind), await Store(c, file));
            return Results.Json(images[me], Options, statusCode: 201);
        });
        app.MapDelete($"/{kind}", (HttpContext c) => images.Remove(Caller(c)) ? Results.NoContent() : throw new Fail(404));
    }

    /// <summary>Takes the login of a Basic authorization header, registering it on first use.</summary>
    void Identify(HttpContext c)
    {
        string? header = c.Request.Headers.Authorization;
        if (header == null || !header.StartsWith("Basic "))
            return;
        var pair = Encoding.ASCII.GetString(Convert.FromBase64String(header[6..])).Split(':', 2);
        if (pair.Length < 2 || (Register(pair[0]).Password ??= pair[1]) != pair[1])
            throw new Fail(401);
        c.Items["login"] = pair[0];
    }

    static string Caller(HttpContext c) => c.Items["login"] as string ?? throw new Fail(401);

    User Known(string login) => users.TryGetValue(login, out var user) ? user : throw new Fail(404);

    User Register(string login) => users.TryGetValue(login, out var user) ? user : users[login] = new User(Next("user"), login);

    int Next(string sequence) => sequences[sequence] = sequences.GetValueOrDefault(sequence) + 1;

    static bool Touches(Update u, string login) => u.User == login || u.Recipient == login;

    /// <summary>A private message is seen only by its sender and recipient; a null login sees public updates only.</summary>
    static bool Sees(Update u, string? login) => u.Type != "PrivateMessage" || login != null && Touches(u, login);

    /// <summary>The login's and its tracked users' updates, and those addressed to it; private ones only its own.</summary>
    Func<Update, bool> Dashboard(string login, bool withPrivate) => u =>
        (Touches(u, login) || subscriptions.Any(s => s.Tracking == login && s.Tracked == u.User)) && Sees(u, withPrivate ? login : null);

    static Func<Update, bool> Tagged(string tag) => u => Sees(u, null) && u.Body.Contains("#" + tag, StringComparison.OrdinalIgnoreCase);

    /// <summary>One update of the given kind by id, where the caller may see it.</summary>
    Update Find(HttpContext c, int id, Func<Update, bool> of) =>
        updates.FirstOrDefault(u => u.Id == id && of(u) && Sees(u, c.Items["login"] as string)) ?? throw new Fail(404);

    Update Add(string type, string user, string? recipient, string body, string transport)
    {
        Register(user);
        if (recipient != null)
            Register(recipient);
        var update = new Update { Id = Next("update"), Type = type, User = user, Recipient = recipient, Body = body, Transport = transport };
        updates.Add(update);
        return update;
    }

    async Task<string> Store(HttpContext c, IFormFile file)
    {
        using var bytes = new MemoryStream();
        await file.CopyToAsync(bytes);
        files.Add(bytes.ToArray());
        return $"{c.Request.Scheme}://{c.Request.Host}/uploads/{files.Count - 1}";
    }

    /// <summary>A list, newest first: ids above `since`, then `offset` skipped and `limit` (20) taken.</summary>
    static IResult Page<T>(HttpContext c, IEnumerable<T> items, Func<T, int> id, Func<T, object> json, int since)
    {
        var query = c.Request.Query;
        int limit = int.TryParse(query["limit"], out var l) ? l : 20, offset = int.TryParse(query["offset"], out var o) ? o : 0;
        return Results.Json(items.Where(i => id(i) > since).OrderByDescending(id).Skip(offset).Take(limit).Select(json).ToList(), Options);
    }

    IResult Messages(HttpContext c, Func<Update, bool> filter, int since = 0) => Page(c, updates.Where(filter), u => u.Id, Json, since);

    static IResult Pictures(HttpContext c, IEnumerable<Picture> items, int since = 0) =>
        Page(c, items, p => p.Id, p => new { p.Id, p.Url, update_path = $"/updates/{p.Update}" }, since);

    IResult Subscriptions(Func<Subscription, bool> filter) => Results.Json(subscriptions.Where(filter).Reverse().Select(s => new
    {
        tracked_user_path = "/users/" + s.Tracked,
        tracking_user_path = "/users/" + s.Tracking,
        transport = Transport(s.Transport),
    }).ToList(), Options);

    static string Date(DateTime date) => date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

    static object Transport(string name) => new { id = Array.IndexOf(Transports, name) + 1, name };

    object Json(Update u) => new
    {
        id = u.Id,
        created_at = Date(u.CreatedAt),
        transport = Transport(u.Transport),
        body = u.Body,
        type = u.Type,
        user_path = "/users/" + u.User,
        recipient_path = u.Recipient == null ? null : "/users/" + u.Recipient,
        pictures_path = pictures.Any(p => p.Update == u.Id) ? $"/updates/{u.Id}/pictures" : null,
        recording_path = u.Recording == null ? null : $"/updates/{u.Id}/recording",
        movie_path = u.Movie == null ? null : $"/updates/{u.Id}/movie",
    };
}
