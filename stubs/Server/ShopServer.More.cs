// Stand-in for the shop's REST server: "More" menu, contact, refer-a-friend, alerts, surveys, link navigation and Google Places.
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

namespace EldeVia.Server;

public sealed partial class ShopServer
{
    /// <summary>
    /// Builds the JSON answers for the shop's "More" menu, contact page, refer-a-friend, alerts,
    /// surveys and link mapping from the shared State and the caller's Account, wrapping each in
    /// Ok, With or Err; the two Places methods instead answer in Google's own shape, without that
    /// wrapping.
    /// </summary>
    JsonNode GetMenu(Req r)
    {
        var key = r.Account.IsGuest || r.Account.Role != "Customer" ? "Guest" : "Customer";
        var menu = State.Menus.TryGetValue(key, out var m) ? m : new List<MenuEntry>();
        return Ok(r.Account, menu.Select(e => (JsonNode?)new JsonObject { ["Name"] = e.Name, ["Page"] = e.Page, ["Ref"] = e.Ref }).ToArray());
    }

    JsonNode GetContactUs(Req r)
    {
        var c = State.ContactUs;
        return Ok(r.Account, new JsonObject
        {
            ["Title"] = c.Title, ["TextBlock"] = c.TextBlock, ["Phone"] = c.Phone, ["Email"] = c.Email, ["AddressBlock"] = c.AddressBlock,
        });
    }

    JsonNode GetReferAFriend(Req r)
    {
        var a = r.Account;
        if (a.IsGuest) return Err(422, NeedLogin);
        var raf = State.ReferAFriend;
        var link = raf.ShareLink.Replace("{CustomerNum}", a.CustomerNum);
        return Ok(a, new JsonObject
        {
            ["ImgUrl"] = Img(raf.Picture, 600), ["Title"] = raf.Title,
            ["OrderedList"] = new JsonArray(raf.Steps.Select((s, i) => (JsonNode?)new JsonObject { ["Desc"] = s, ["ListNumber"] = (i + 1).ToString() }).ToArray()),
            ["ShareLink"] = link, ["ShareBody"] = raf.ShareBody + link, ["Notes"] = raf.Notes,
        });
    }

    // ---------------------------------------------------------------- alerts

    JsonNode GetPushNotifications(Req r)
    {
        var a = r.Account;
        var list = a.Notifications.Where(p => !p.Deleted).OrderByDescending(p => p.Date).ToList();
        var env = Ok(a, list.Select(p => (JsonNode?)new JsonObject
        {
            ["Id"] = p.Id, ["Date"] = p.Date.ToString("s"), ["Title"] = p.Title, ["Body"] = p.Body, ["Channel"] = p.Channel,
            ["Link"] = p.Link, ["MarkedAsRead"] = p.MarkedAsRead, ["AppPage"] = p.AppPage, ["EntityId"] = p.EntityId,
        }).ToArray());
        return With(env, ("ListName", "Alerts"), ("ListItemCount", list.Count(p => !p.MarkedAsRead)));
    }

    JsonNode UpdatePushNotifications(Req r)
    {
        var a = r.Account;
        if (a.IsGuest) return Err(422, NeedLogin);
        var type = r.S("UpdateType");
        var p = a.Notifications.FirstOrDefault(x => !x.Deleted && x.Id.ToString() == r.S("Id"));
        if (p == null && r.S("Title").Length > 0) // opened from a push on the device: find it by title (and date)
            p = a.Notifications.Where(x => !x.Deleted && x.Title == r.S("Title")).OrderByDescending(x => x.Date).FirstOrDefault();
        if (p == null) return Err(422, "This alert no longer exists.");
        switch (type)
        {
            case "Read": p.MarkedAsRead = true; break;
            case "Unread": p.MarkedAsRead = false; break;
            case "Delete": p.Deleted = true; break;
            default: return Err(422, "Unknown update type.");
        }
        return Ok(a, Dummy());
    }

    // ---------------------------------------------------------------- surveys

    JsonElement? FindSurvey(string type) =>
        State.Surveys.FirstOrDefault(s => s.Key.Equals(type, StringComparison.OrdinalIgnoreCase)) is { Key: not null } s ? s.Value : null;

    JsonNode GetSurvey(Req r)
    {
        if (FindSurvey(r.S("Type")) is not { } survey) return Err(422, "Sorry, Could not determine Suvey Type.");
        return Ok(r.Account, JsonNode.Parse(survey.GetRawText()));
    }

    JsonNode UpdateSurveyResults(Req r)
    {
        var a = r.Account;
        if (a.IsGuest) return Err(422, NeedLogin);
        if (FindSurvey(r.S("Type")) is null) return Err(422, "Sorry, Could not determine Suvey Type.");
        if (r.Node("Questions") is not JsonArray { Count: > 0 } questions
            || questions.OfType<JsonObject>().All(q => q.FirstOrDefault(kv => kv.Key.Equals("Answers", StringComparison.OrdinalIgnoreCase)).Value is not JsonArray { Count: > 0 }))
            return Err(422, "Please answer the survey before submitting.");
        State.SurveyResults.Add(new StoredSurvey { Email = a.Email, Date = State.Clock(), Result = JsonSerializer.SerializeToElement(r.Body) });
        if (r.I("PushNotificationId") is { } pid && a.Notifications.FirstOrDefault(p => p.Id == pid) is { } push) push.MarkedAsRead = true;
        return With(Ok(a, Dummy()), ("SuccessMessage", "Thank you for your feedback!"));
    }

    // ---------------------------------------------------------------- links

    /// <summary>Maps a link (push, banner, web page, app link) to the app page that shows it, using the app's PageKeys names.</summary>
    JsonNode GetNavigation(Req r)
    {
        var url = r.S("url");
        // a path alone ("/cart") is a link on the shop's own site (on Linux Uri would take it for a file path)
        if (!(url.StartsWith('/') ? Uri.TryCreate(new Uri($"https://{State.ShopHost}"), url, out var uri) : Uri.TryCreate(url, UriKind.Absolute, out uri)))
            return Err(422, "This link is not valid.");
        var nav = new JsonObject { ["Page"] = null, ["Ref"] = null, ["Url"] = url };
        if (uri.Scheme is not ("http" or "https") || !uri.Host.Equals(State.ShopHost, StringComparison.OrdinalIgnoreCase))
        {
            nav["Page"] = "ExternalWebsite";
            return Ok(r.Account, nav);
        }
        var path = uri.AbsolutePath.ToLowerInvariant();
        var rule = State.Navigation.FirstOrDefault(n => n.Exact ? path == n.Prefix : path.StartsWith(n.Prefix.ToLowerInvariant(), StringComparison.Ordinal));
        nav["Page"] = rule?.Page ?? "WebViewPage";
        if (rule is { Ref: true })
        {
            var digits = new string(path[rule.Prefix.Length..].TakeWhile(char.IsDigit).ToArray());
            if (!int.TryParse(digits, out var id)) return Err(422, "This link is not valid.");
            nav["Ref"] = id;
        }
        if (rule?.Page == "ResetPasswordPage")
        {
            var q = HttpUtility.ParseQueryString(uri.Query);
            nav["PasswordResetToken"] = q["token"];
            nav["PasswordResetEmail"] = q["email"];
            var reset = State.PasswordResets.FirstOrDefault(p => p.Token == q["token"]);
            if (reset == null || reset.Expires < State.Clock())
                nav["TokenExpiredMessage"] = "This password reset link has expired. Please request a new one.";
        }
        return Ok(r.Account, nav);
    }

    // ---------------------------------------------------------------- Google Places

    static bool KeyOk(string key, string expected) => !string.IsNullOrEmpty(key) && (expected.Length == 0 || key == expected);

    static string Describe(Address x) => $"{x.Number} {x.Street}, {x.City}, {x.State} {x.Zip}, USA";

    /// <summary>Answers as Google's autocomplete does (snake_case, read by the app with Newtonsoft).</summary>
    JsonNode PlacesAutocomplete(string input, string key)
    {
        // Google answers REQUEST_DENIED for a key it rejects; here any non-empty key passes when
        // State.MapsApiKey is empty, and otherwise only that exact key passes.
        if (!KeyOk(key, State.MapsApiKey)) return new JsonObject { ["status"] = "REQUEST_DENIED", ["predictions"] = new JsonArray() };
        var words = input.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        // Google predicts from its own map data; this stub searches only State.Addresses, keeping
        // each address whose Describe text contains every word of input, ignoring case, so "main
        // 98" keeps an address only when both words occur in it.
        var hits = words.Length == 0 ? new List<Address>()
            : State.Addresses.Where(x => words.All(w => Describe(x).Contains(w, StringComparison.OrdinalIgnoreCase))).ToList();
        return new JsonObject
        {
            ["status"] = hits.Count == 0 ? "ZERO_RESULTS" : "OK",
            ["predictions"] = new JsonArray(hits.Select(x => (JsonNode?)new JsonObject
            {
                // Google's predictions also carry fields such as terms, types and
                // matched_substrings, which this stub leaves out.
                ["description"] = Describe(x), ["id"] = x.PlaceId, ["place_id"] = x.PlaceId, ["reference"] = x.PlaceId,
                ["structured_formatting"] = new JsonObject { ["main_text"] = $"{x.Number} {x.Street}", ["secondary_text"] = $"{x.City}, {x.State}, USA" },
            }).ToArray()),
        };
    }

    /// <summary>
    /// Answers as Google's place details does. The app reads this one through Refit (System.Text.Json, which ignores
    /// Newtonsoft's [JsonProperty] names), so each renamed field is sent under Google's name and the C# name too.
    /// </summary>
    JsonNode PlaceDetails(string placeId, string key)
    {
        if (!KeyOk(key, State.MapsApiKey)) return new JsonObject { ["status"] = "REQUEST_DENIED" };
        var x = State.Addresses.FirstOrDefault(a => a.PlaceId == placeId);
        if (x == null) return new JsonObject { ["status"] = "NOT_FOUND" };
        JsonNode Comp(string longName, string shortName, params string[] types) => new JsonObject
        {
            ["long_name"] = longName, ["short_name"] = shortName, ["LongName"] = longName, ["ShortName"] = shortName,
            ["types"] = new JsonArray(types.Select(t => (JsonNode?)JsonValue.Create(t)).ToArray()),
        };
        // Only WA and OR get a full state name in long_name; any other code is sent as it is,
        // where Google would give the state's full name.
        var states = new Dictionary<string, string> { ["WA"] = "Washington", ["OR"] = "Oregon" };
        var comps = new JsonArray(
            Comp(x.Number, x.Number, "street_number"), Comp(x.Street, x.Street, "route"), Comp(x.City, x.City, "locality", "political"),
            Comp(states.GetValueOrDefault(x.State, x.State), x.State, "administrative_area_level_1", "political"),
            Comp("United States", "US", "country", "political"), Comp(x.Zip, x.Zip, "postal_code"));
        var html = $"<span class=\"street-address\">{x.Number} {x.Street}</span>, <span class=\"locality\">{x.City}</span>, " +
                   $"<span class=\"region\">{x.State}</span> <span class=\"postal-code\">{x.Zip}</span>";
        return new JsonObject
        {
            ["status"] = "OK",
            ["result"] = new JsonObject
            {
                ["formatted_address"] = Describe(x), ["FullAddress"] = Describe(x),
                ["name"] = $"{x.Number} {x.Street}", ["StreetAddress"] = $"{x.Number} {x.Street}",
                ["place_id"] = x.PlaceId, ["PlaceId"] = x.PlaceId,
                ["adr_address"] = html, ["HtmlAddress"] = html,
                ["address_components"] = comps, ["AddressComponents"] = comps.DeepClone(),
            },
        };
    }
}
