// Stand-in for the shop's REST server: the HTTP host on 127.0.0.1, request checks (NST, Token) and the ReturnItem envelope.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace EldeVia.Server;

/// <summary>
/// The shop server. <c>using var s = ShopServer.Start(port: 0);</c> then point the app's API at <see cref="BaseUrl"/>.
/// Every JSON answer is a ReturnItem envelope sent with HTTP 200; the envelope's StatusCode says 200, 422 (ErrorList
/// holds what the app shows) or 401 (ErrorList holds NST_INVALID / TOKEN_INVALID / TOKEN_EXPIRED / CUSTOMERID_INVALID),
/// because the app's Refit client throws away any non-2xx answer before it can read the envelope.
/// </summary>
public sealed partial class ShopServer : IDisposable, IAsyncDisposable
{
    readonly WebApplication _app;
    public ShopState State { get; }
    /// <summary>e.g. http://127.0.0.1:5123 (no trailing slash).</summary>
    public string BaseUrl { get; private set; } = "";
    public int Port { get; private set; }
    /// <summary>The base address to give the app's Google Places client (API.ApiBaseAddress).</summary>
    public string GooglePlacesBaseUrl => BaseUrl + "/maps/api/place/";

    ShopServer(ShopState state, WebApplication app) { State = state; _app = app; }

    /// <summary>The seed.json shipped beside the assembly (copied to the output folder).</summary>
    public static string DefaultDataFile => Path.Combine(AppContext.BaseDirectory, "seed.json");

    /// <summary>Starts the server on 127.0.0.1:<paramref name="port"/> (0 picks a free port) with data from <paramref name="dataFile"/>.</summary>
    public static ShopServer Start(int port = 0, string? dataFile = null)
    {
        var state = ShopState.Load(dataFile ?? DefaultDataFile);
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
        {
            ApplicationName = typeof(ShopServer).Assembly.GetName().Name,
            ContentRootPath = AppContext.BaseDirectory,
        });
        builder.Logging.ClearProviders();
        builder.WebHost.UseKestrel(o => o.Listen(IPAddress.Loopback, port));
        var app = builder.Build();
        var server = new ShopServer(state, app);
        app.Run(server.HandleAsync);
        app.StartAsync().GetAwaiter().GetResult();
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        var uri = new Uri(address.Replace("[::]", "127.0.0.1"));
        server.Port = uri.Port;
        server.BaseUrl = $"http://127.0.0.1:{uri.Port}";
        return server;
    }

    /// <summary>Blocks until the process is asked to stop (Ctrl+C, SIGTERM) or <see cref="Stop"/> is called.</summary>
    public void WaitForShutdown() => _app.WaitForShutdownAsync().GetAwaiter().GetResult();
    public void Stop() => _app.StopAsync().GetAwaiter().GetResult();
    public void Dispose() { try { Stop(); } catch (ObjectDisposedException) { } ((IDisposable)_app).Dispose(); }
    public async ValueTask DisposeAsync() { await _app.StopAsync(); await _app.DisposeAsync(); }

    /// <summary>Issues a token for an account as log-in would (for tests that start signed in).</summary>
    public string IssueToken(string email)
    {
        lock (State) return NewSession(State.FindAccount(email) ?? throw new ArgumentException($"no account {email}")).Token;
    }

    // ---------------------------------------------------------------- HTTP

    static readonly byte[] Png1x1 = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");
    static readonly JsonSerializerOptions Out = new() { WriteIndented = false };

    async Task HandleAsync(HttpContext ctx)
    {
        var path = ctx.Request.Path.Value ?? "/";
        if (path.StartsWith("/images/", StringComparison.OrdinalIgnoreCase))
        {
            ctx.Response.ContentType = "image/png";
            await ctx.Response.Body.WriteAsync(Png1x1);
            return;
        }
        JsonNode answer;
        if (path.EndsWith("/autocomplete/json", StringComparison.OrdinalIgnoreCase) || path.EndsWith("/details/json", StringComparison.OrdinalIgnoreCase))
        {
            lock (State) answer = path.EndsWith("/autocomplete/json", StringComparison.OrdinalIgnoreCase)
                ? PlacesAutocomplete(ctx.Request.Query["input"].ToString(), ctx.Request.Query["key"].ToString())
                : PlaceDetails(ctx.Request.Query["placeid"].ToString(), ctx.Request.Query["key"].ToString());
        }
        else if (!HttpMethods.IsPost(ctx.Request.Method))
        {
            ctx.Response.StatusCode = 405;
            return;
        }
        else
        {
            string text;
            using (var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8)) text = await reader.ReadToEndAsync();
            JsonObject body;
            try { body = string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text) as JsonObject ?? new JsonObject(); }
            catch (JsonException) { await WriteJson(ctx, Err(422, "The request body is not valid JSON.")); return; }
            var route = path.TrimEnd('/').Equals("/appmainl", StringComparison.OrdinalIgnoreCase)
                ? ctx.Request.Query["Method"].ToString() : path.TrimEnd('/').ToLowerInvariant();
            var req = new Req(body, ctx.Request.Headers["NST"].ToString(), ctx.Request.Headers["Token"].ToString());
            lock (State) answer = Dispatch(route, req);
        }
        await WriteJson(ctx, answer);
    }

    static async Task WriteJson(HttpContext ctx, JsonNode answer)
    {
        ctx.Response.StatusCode = 200;
        ctx.Response.ContentType = "application/json; charset=utf-8";
        await ctx.Response.WriteAsync(answer.ToJsonString(Out));
    }

    /// <summary>One request: the JSON body (keys matched case-insensitively) and the NST and Token headers.</summary>
    sealed record Req(JsonObject Body, string Nst, string Token)
    {
        public Account Account { get; set; } = null!;
        public Session Session { get; set; } = null!;
        public JsonNode? Node(string key) => Body.FirstOrDefault(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase)).Value;
        public string S(string key)
        {
            if (Node(key) is not JsonValue v) return "";
            return v.GetValueKind() switch
            {
                JsonValueKind.String => v.GetValue<string>().Trim(),
                JsonValueKind.True => "True",
                JsonValueKind.False => "False",
                JsonValueKind.Number => v.ToJsonString(),
                _ => "",
            };
        }
        public int? I(string key) => int.TryParse(S(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : null;
        public bool? B(string key) => bool.TryParse(S(key), out var b) ? b : null;
    }

    JsonNode Dispatch(string route, Req r)
    {
        // routes that only need the NST
        Func<Req, JsonNode>? open = route switch
        {
            "/login" => LogIn, "/sociallogin" => SocialLogIn, "/createcustomer" => Register, "/createsocialcustomer" => SocialRegister,
            "/checkzipcode" => CheckZipcode, "/passwordrecovery" => ForgotPassword, "/passwordreset" => ResetPassword,
            _ => null,
        };
        Func<Req, JsonNode>? withToken = route switch
        {
            "/changeemail" => UpdateEmail, "/updatepaymentinfo" => UpdatePaymentInfo,
            "GetSalesRepInfo" => GetSalesRepInfo, "GetConfirmationPage_GS" => GetConfirmation, "GetNavigation" => GetNavigation,
            "UpdateCustomerDevice" => UpdateCustomerDevice, "GetAppVersionInfo" => CheckForUpdates,
            "GetItems" => GetItems, "GetSlider" => GetSlider, "GetItemDetails" or "GetItemDetails_GS" => GetItemDetails,
            "GetMenu" => GetMenu, "GetLoginOptions" => GetLoginOptions, "GetTiles" => GetTiles, "GetCategories" => GetCategories,
            "GetCart" or "GetCart_GS" => GetCart, "UpdateCart" or "UpdateCart_GS" => UpdateCart,
            "GetPushNotifications" => GetPushNotifications, "UpdatePushNotifications" => UpdatePushNotifications,
            "GetPaymentInfo" => GetPaymentInfo, "GetContactUs" => GetContactUs, "GetCustomerInfo" => GetCustomerInfo,
            "GetCustomerStatus" => GetCustomerStatus, "UpdateCustomerInfo" => UpdateCustomerInfo,
            "GetOrderHistory" => GetOrderHistory, "GetInvoiceHistoryDetails" => GetOrderHistoryDetails,
            "GetDeliverySkips" => GetDeliverySkips, "UpdateDeliverySkips" => UpdateDeliverySkips,
            "UpdateDeliveryInfo_GS" => UpdateDeliveryInfo, "GetDeliveryInfo_GS" => GetDeliveryInfo,
            "UpdateConfirm_GS" => UpdateConfirm, "UpdateCartCheckout_GS" => UpdateCartCheckout, "ValidateConfirm_GS" => ValidateConfirm,
            "GetCustomerSettings" => GetCustomerSettings, "UpdateCustomerSettings" => UpdateCustomerSettings,
            "UpdateCartCoupon" => UpdateCartCoupon, "UpdateProductReview" => UpdateProductReview, "GetProductReviews" => GetProductReviews,
            "GetReferAFriend" => GetReferAFriend, "UpdateSalesRepInfo_GS" => UpdateSalesRepInfo, "UpdateUnlinkSocialLogin" => UnlinkSocial,
            "GetSurvey" => GetSurvey, "UpdateSurveyResults" => UpdateSurveyResults,
            _ => null,
        };
        if (open == null && withToken == null) return Err(404, $"Unknown route {route}.");
        if (!LooksLikeJwt(r.Nst)) { Log(route, null); return Err(401, "NST_INVALID"); }
        if (open != null) { Log(route, r.S("email")); return open(r); }

        if (string.IsNullOrWhiteSpace(r.Token) || !State.Sessions.TryGetValue(r.Token.Trim(), out var session))
        { Log(route, null); return Err(401, "TOKEN_INVALID"); }
        if (session.Issued + State.TokenLifetime < State.Clock())
        { State.Sessions.Remove(session.Token); Log(route, session.Account.Email); return Err(401, "TOKEN_EXPIRED"); }
        if (!session.Account.IsGuest && !State.Accounts.Contains(session.Account))
        { Log(route, session.Account.Email); return Err(401, "CUSTOMERID_INVALID"); }
        r.Account = session.Account;
        r.Session = session;
        Log(route, session.Account.Email);
        return withToken!(r);
    }

    void Log(string route, string? who) => State.RequestLog.Add(who == null ? route : $"{route} {who}");

    /// <summary>The NST is a JWT the app signs; the server only checks its shape: three base64url parts, a JSON header naming an alg.</summary>
    public static bool LooksLikeJwt(string? token)
    {
        if (string.IsNullOrWhiteSpace(token)) return false;
        var parts = token.Trim().Split('.');
        if (parts.Length != 3 || parts[0].Length == 0 || parts[1].Length == 0) return false;
        try
        {
            var s = parts[0].Replace('-', '+').Replace('_', '/');
            s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
            var header = JsonNode.Parse(Convert.FromBase64String(s)) as JsonObject;
            return header?["alg"] != null;
        }
        catch (Exception e) when (e is FormatException or JsonException) { return false; }
    }

    Session NewSession(Account a)
    {
        var s = new Session { Token = Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant() + Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant(), Account = a, Issued = State.Clock() };
        State.Sessions[s.Token] = s;
        return s;
    }

    // ---------------------------------------------------------------- envelope

    static JsonObject Err(int code, params string[] errors) => new()
    {
        ["StatusCode"] = code,
        ["ErrorList"] = new JsonArray(errors.Select(e => (JsonNode?)JsonValue.Create(e)).ToArray()),
        ["Data"] = null,
    };

    static JsonObject Err(int code, IEnumerable<string> errors) => Err(code, errors.ToArray());

    /// <summary>A 200 envelope carrying <paramref name="data"/> and what the app reads about the customer.</summary>
    JsonObject Ok(Account? a, params JsonNode?[] data)
    {
        var e = new JsonObject
        {
            ["StatusCode"] = 200,
            ["ErrorList"] = new JsonArray(),
            ["Data"] = new JsonArray(data),
            ["ListItemCount"] = data.Length,
            ["CurrentDateTime"] = State.Clock().ToString("s", CultureInfo.InvariantCulture),
            ["MapsAPIKey"] = State.MapsApiKey,
        };
        if (a == null) return e;
        e["CustomerStatus"] = a.IsGuest ? "Not Available" : a.Status;
        if (a.IsGuest || a.Role != "Customer") return e;
        var nd = NextDeliveryDate(a);
        e["CustomerNum"] = a.CustomerNum;
        e["CustomerName"] = a.Name;
        e["CustomerGuid"] = a.CustomerGuid;
        e["CustomerRegDate"] = a.RegDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        e["CustomerNDDate"] = nd.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        e["CustomerNDDateIsInOddWeek"] = IsOddWeek(nd);
        e["CustomerDeliveryDoW"] = a.DeliveryDay.ToString();
        e["NDIsSkipped"] = a.Skips.Contains(nd);
        e["CustomerOrderIsLocked"] = a.OrderLocked;
        e["CustomerOrderLockedMsg"] = a.OrderLocked ? a.OrderLockedMsg : "";
        e["TotalQtyInND"] = NextDelivery(a).Sum(l => l.Qty).ToString(CultureInfo.InvariantCulture);
        e["CurrentBalance"] = a.Orders.Sum(o => o.Amount);
        return e;
    }

    static JsonObject With(JsonObject envelope, params (string Key, JsonNode? Value)[] fields)
    {
        foreach (var (k, v) in fields) envelope[k] = v;
        return envelope;
    }

    static JsonObject UserJson(string? token, string msg, string? adminRole = null) =>
        new() { ["Token"] = token, ["UserMsg"] = msg, ["AdminRole"] = adminRole };

    static JsonObject Dummy() => new();

    string Img(string picture, int size) => $"{BaseUrl}/images/{size}/{Uri.EscapeDataString(picture)}";

    static bool IsOddWeek(DateTime d) => ISOWeek.GetWeekOfYear(d) % 2 == 1;

    /// <summary>The customer's next delivery: the first delivery day after today that is after the last delivery already ordered.</summary>
    public DateTime NextDeliveryDate(Account a)
    {
        var d = State.Clock().Date.AddDays(1);
        if (a.LastOrderedDelivery is { } last && last >= d) d = last.AddDays(1);
        while (d.DayOfWeek != a.DeliveryDay) d = d.AddDays(1);
        return d;
    }

    static string Money(decimal m) => (m < 0 ? "-$" : "$") + Math.Abs(m).ToString("#,0.00", CultureInfo.InvariantCulture);
}
