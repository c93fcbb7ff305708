// Stand-in for the shop's REST server: log-in, registration, passwords, customer/delivery/payment info, settings, sales reps.
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace EldeVia.Server;

public sealed partial class ShopServer
{
    static readonly Regex EmailRx = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    const string NeedLogin = "Please log in to continue.";
    const string LoginFailed = "Log In Failed. Please check your email/password and try again.";

    static bool ValidPassword(string p) => p.Length >= 6 && p.Any(char.IsAsciiDigit) && p.Any(char.IsAsciiLetterUpper);
    const string PasswordRule = "Password must be at least 6 characters long and include a number and an upper case letter.";
    static string Digits(string s) => new(s.Where(char.IsDigit).ToArray());
    static string Provider(string p) =>
        p.Contains("Facebook", StringComparison.OrdinalIgnoreCase) ? "Facebook"
        : p.Contains("Google", StringComparison.OrdinalIgnoreCase) ? "Google"
        : p.Contains("Apple", StringComparison.OrdinalIgnoreCase) ? "Apple" : "";

    string? ZipError(string zip) =>
        !Regex.IsMatch(zip, @"^\d{5}$") ? "Please enter a valid 5-digit zip code."
        : !State.ServiceZips.Contains(zip) ? $"Sorry, we don't deliver to {zip} yet." : null;

    static bool HasDeliveryInfo(Account a) =>
        !string.IsNullOrWhiteSpace(a.Addr1) && !string.IsNullOrWhiteSpace(a.City) && !string.IsNullOrWhiteSpace(a.State)
        && !string.IsNullOrWhiteSpace(a.Postal) && !string.IsNullOrWhiteSpace(a.Phone1);

    /// <summary>Moves a getting-started customer along: zip → delivery address → payment info.</summary>
    static void Advance(Account a)
    {
        if (!a.Status.StartsWith("Get Started", StringComparison.Ordinal)) return;
        bool addr = HasDeliveryInfo(a), card = a.Card != null;
        a.Status = addr && card ? "Get Started-Payment Info Complete"
            : addr ? "Get Started-Delivery Address Complete" : "Get Started-Delivery Zip Complete";
    }

    Account NewCustomer(string email, string zip)
    {
        var num = State.Accounts.Select(x => int.TryParse(x.CustomerNum, out var n) ? n : 0).DefaultIfEmpty(100400).Max() + 1;
        var a = new Account
        {
            Email = email, Role = "Customer", Status = "Get Started-Delivery Zip Complete", Postal = zip,
            CustomerNum = num.ToString(CultureInfo.InvariantCulture), RegDate = State.Clock().Date,
        };
        State.Accounts.Add(a);
        return a;
    }

    // ---------------------------------------------------------------- sign-in

    JsonNode LogIn(Req r)
    {
        var email = r.S("email"); var password = r.Node("password")?.ToString() ?? "";
        if (email.Length == 0) return Err(422, "Please provide your email.");
        if (password.Length == 0) return Err(422, "Please provide your password.");
        var a = State.FindAccount(email);
        if (a == null) return Err(422, LoginFailed);
        if (a.Password == null)
            return Err(422, $"This account signs in with {string.Join(" or ", a.Social.Where(s => s.Value != "").Select(s => s.Key))}. Use that button, or set a password with Forgot Password.");
        if (a.Password != password) return Err(422, LoginFailed);
        // each guest log-in gets a guest session of its own, so guests never share a cart or a coupon
        var who = a.IsGuest ? new Account { Email = a.Email, Role = "Guest", Status = "Not Available" } : a;
        var s = NewSession(who);
        return Ok(who, UserJson(s.Token, a.IsGuest ? "Welcome, guest!" : $"Welcome back, {a.Name}!", a.Role.StartsWith("Admin", StringComparison.Ordinal) ? a.Role : null));
    }

    JsonNode SocialLogIn(Req r)
    {
        var email = r.S("email"); var id = r.S("id"); var provider = Provider(r.S("provider"));
        if (provider.Length == 0 || id.Length == 0) return Err(422, "Unknown social login provider.");
        var a = State.Accounts.FirstOrDefault(x => x.Social.TryGetValue(provider, out var v) && v == id);
        if (a == null)
        {
            if (email.Length == 0) return Err(422, "Your social account does not contain an email. Please sign up with your email instead.");
            a = State.FindAccount(email);
            if (a == null || a.IsGuest) return Err(422, $"No account is linked to this {provider} login. Please sign up first.");
            a.Social[provider] = id; // same verified email: link it
        }
        var s = NewSession(a);
        return Ok(a, UserJson(s.Token, $"Welcome back, {a.Name}!", a.Role.StartsWith("Admin", StringComparison.Ordinal) ? a.Role : null));
    }

    JsonNode Register(Req r)
    {
        var email = r.S("Email"); var zip = r.S("ZipCode"); var password = r.Node("Password")?.ToString() ?? "";
        var errors = new List<string>();
        if (!EmailRx.IsMatch(email)) errors.Add("Please check your email and try again.");
        else if (State.FindAccount(email) != null) errors.Add("An account with this email already exists. Please log in.");
        if (ZipError(zip) is { } z) errors.Add(z);
        if (!ValidPassword(password)) errors.Add(PasswordRule);
        // a refused sign-up still holds the user (without a token): its callers read ErrorList only when Data is there
        if (errors.Count > 0) return With(Err(422, errors), ("Data", new JsonArray(UserJson(null, ""))));
        var a = NewCustomer(email, zip);
        a.Password = password;
        var s = NewSession(a);
        return Ok(a, UserJson(s.Token, "Welcome to EldeVia! Your account is ready."));
    }

    JsonNode SocialRegister(Req r)
    {
        var email = r.S("email"); var zip = r.S("zipcode"); var id = r.S("id"); var provider = Provider(r.S("provider"));
        var errors = new List<string>();
        if (provider.Length == 0 || id.Length == 0) errors.Add("Unknown social login provider.");
        if (!EmailRx.IsMatch(email)) errors.Add("Your social account does not contain an email. Please sign up with your email instead.");
        else if (State.FindAccount(email) != null) errors.Add("An account with this email already exists. Please log in.");
        if (ZipError(zip) is { } z) errors.Add(z);
        if (errors.Count > 0) return With(Err(422, errors), ("Data", new JsonArray(UserJson(null, ""))));
        var a = NewCustomer(email, zip);
        a.Social[provider] = id;
        var s = NewSession(a);
        return Ok(a, UserJson(s.Token, "Welcome to EldeVia! Your account is ready."));
    }

    JsonNode CheckZipcode(Req r)
    {
        var zip = r.S("zipcode");
        if (zip.Length == 0) zip = r.S("zip");
        return ZipError(zip) is { } e ? Err(422, e) : Ok(null, UserJson(null, $"Great news! We deliver to {zip}."));
    }

    // ---------------------------------------------------------------- passwords and email

    JsonNode ForgotPassword(Req r)
    {
        var email = r.S("email");
        if (email.Length == 0) return Err(422, "Please provide your email and try again");
        if (!EmailRx.IsMatch(email)) return Err(422, "Please check your email and try again");
        var a = State.FindAccount(email);
        if (a == null || a.IsGuest) return Err(422, "We could not find an account with that email.");
        var token = Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant();
        State.PasswordResets.RemoveAll(p => p.Email.Equals(a.Email, StringComparison.OrdinalIgnoreCase));
        State.PasswordResets.Add(new PasswordReset
        {
            Email = a.Email, Token = token, Expires = State.Clock().AddHours(24),
            Link = $"https://{State.ShopHost}/passwordrecovery/confirm?token={token}&email={Uri.EscapeDataString(a.Email)}",
        });
        Console.WriteLine($"mail to {a.Email}: reset your password at {State.PasswordResets[^1].Link}"); // the mail the user opens the link from
        return Ok(null, UserJson(null, $"We sent instructions to reset your password to {a.Email}."));
    }

    JsonNode ResetPassword(Req r)
    {
        var email = r.S("email"); var token = r.S("Token");
        var p1 = r.Node("NewPassword")?.ToString() ?? ""; var p2 = r.Node("ConfirmNewPassword")?.ToString() ?? "";
        var reset = State.PasswordResets.FirstOrDefault(p => p.Token == token && p.Email.Equals(email, StringComparison.OrdinalIgnoreCase));
        if (reset == null || reset.Expires < State.Clock()) return Err(422, "This password reset link has expired. Please request a new one.");
        if (p1 != p2) return Err(422, "Passwords do not match.");
        if (!ValidPassword(p1)) return Err(422, PasswordRule);
        var a = State.FindAccount(email)!;
        a.Password = p1;
        State.PasswordResets.Remove(reset);
        var s = NewSession(a);
        return Ok(a, UserJson(s.Token, "Your password has been changed."));
    }

    JsonNode UpdateEmail(Req r)
    {
        var a = r.Account;
        if (a.IsGuest) return Err(422, NeedLogin);
        var email = r.S("newemail"); var password = r.Node("password")?.ToString() ?? "";
        if (a.Password == null) return Err(422, "Please set a password before changing your email.");
        if (a.Password != password) return Err(422, "The password is incorrect.");
        if (!EmailRx.IsMatch(email)) return Err(422, "Please check your email and try again.");
        if (State.FindAccount(email) is { } other && other != a) return Err(422, "An account with this email already exists.");
        a.Email = email;
        return Ok(a, UserJson(r.Token, $"Your email is now {email}."));
    }

    JsonNode GetLoginOptions(Req r)
    {
        var a = r.Account;
        if (a.IsGuest) return Err(422, NeedLogin);
        bool Linked(string p) => a.Social.TryGetValue(p, out var v) && !string.IsNullOrEmpty(v);
        return Ok(a, new JsonObject
        {
            ["UpdateEmailText"] = "You log in with {EMAIL} and we send your receipts there.", // the app splits it at {EMAIL}
            ["UpdateEmailText2"] = "Changing it changes both.",
            ["UpdateEmailBtnText"] = "Update Email", ["Email"] = a.Email,
            ["SetPasswordText"] = a.Password == null ? "Set a password to log in with your email too." : "Change the password you log in with.",
            ["SetPasswordBtnText"] = a.Password == null ? "Set Password" : "Change Password",
            ["SocialLinkingText"] = "Link a social account to log in with one tap.",
            ["FacebookConnected"] = Linked("Facebook"), ["GoogleConnected"] = Linked("Google"), ["AppleConnected"] = Linked("Apple"),
        });
    }

    JsonNode UnlinkSocial(Req r)
    {
        var a = r.Account;
        if (a.IsGuest) return Err(422, NeedLogin);
        var p = Provider(r.S("Type"));
        if (p.Length == 0 || !a.Social.TryGetValue(p, out var id) || id.Length == 0) return Err(422, $"Your {(p.Length == 0 ? r.S("Type") : p)} account is not linked.");
        if (a.Password == null && a.Social.Count(s => s.Value != "") == 1) return Err(422, "Set a password before unlinking your last social account.");
        a.Social.Remove(p);
        return With(Ok(a, Dummy()), ("SuccessMessage", $"Your {p} account is no longer linked."));
    }

    // ---------------------------------------------------------------- status, device, version

    JsonNode GetCustomerStatus(Req r) => Ok(r.Account, Dummy());

    JsonNode UpdateCustomerDevice(Req r)
    {
        foreach (var (k, v) in r.Body) r.Account.Device[k] = v?.ToString();
        return Ok(r.Account, Dummy());
    }

    JsonNode CheckForUpdates(Req r)
    {
        var v = State.AppVersion;
        Version.TryParse(r.S("AppVersion"), out var have);
        have ??= new Version(0, 0);
        var latest = Version.Parse(v.Latest); var minimum = Version.Parse(v.Minimum);
        return Ok(r.Account, new JsonObject
        {
            ["AppUpdateAvailable"] = have < latest, ["AppUpdateTitle"] = v.UpdateTitle, ["AppUpdateMsg"] = v.UpdateMsg,
            ["AppForceUpdate"] = have < minimum, ["AppLocked"] = v.Locked, ["AppLockedTitle"] = v.LockedTitle, ["AppLockedMsg"] = v.LockedMsg,
        });
    }

    // ---------------------------------------------------------------- customer and delivery info

    JsonObject CustomerInfoJson(Account a) => new()
    {
        ["CustomerName"] = a.Name, ["Email"] = a.Email,
        ["Phone1"] = a.Phone1, ["Phone1Type"] = a.Phone1Type, ["Phone2"] = a.Phone2, ["Phone2Type"] = a.Phone2Type,
        ["Addr1"] = a.Addr1, ["Addr2"] = a.Addr2, ["City"] = a.City, ["State"] = a.State, ["Postal"] = a.Postal,
        ["Milkman"] = a.Milkman, ["RouteDay"] = a.DeliveryDay.ToString(),
        ["MilkmanRouteDayMsg"] = a.Milkman == null ? $"Your deliveries come on {a.DeliveryDay}s." : $"{a.Milkman} delivers to you on {a.DeliveryDay}s.",
        ["MovingMsg"] = $"Moving? Call us at {State.ContactUs.Phone} and we'll check we deliver there.",
        ["ResidenceTypeName"] = a.ResidenceTypeName, ["DeliveryInstructions"] = a.DeliveryInstructions, ["HowDidYouHear"] = a.HowDidYouHear,
    };

    JsonNode GetCustomerInfo(Req r) => r.Account.IsGuest ? Err(422, NeedLogin) : Ok(r.Account, CustomerInfoJson(r.Account));
    JsonNode GetDeliveryInfo(Req r) => r.Account.IsGuest ? Err(422, NeedLogin) : Ok(r.Account, CustomerInfoJson(r.Account));

    static List<string> PhoneErrors(Req r, bool needType)
    {
        var errors = new List<string>();
        if (Digits(r.S("Phone1")).Length != 10) errors.Add("A Valid Primary Phone number is Required");
        else if (needType && r.S("Phone1Type").Length == 0) errors.Add("Please select the primary phone type.");
        if (r.S("Phone2").Length > 0 && Digits(r.S("Phone2")).Length != 10) errors.Add("Please check the secondary phone number.");
        return errors;
    }

    JsonNode UpdateCustomerInfo(Req r)
    {
        var a = r.Account;
        if (a.IsGuest) return Err(422, NeedLogin);
        var errors = new List<string>();
        if (r.S("CustomerName").Length == 0) errors.Add("Name is required.");
        var email = r.S("Email");
        if (email.Length == 0) errors.Add("Email is required.");
        else if (!EmailRx.IsMatch(email)) errors.Add("Please Check the Format of Your Email!");
        else if (!email.Equals(a.Email, StringComparison.OrdinalIgnoreCase)) errors.Add("To change the email you log in with, use Login Options.");
        errors.AddRange(PhoneErrors(r, true));
        if (errors.Count > 0) return Err(422, errors);
        a.Name = r.S("CustomerName"); a.Phone1 = r.S("Phone1"); a.Phone1Type = r.S("Phone1Type");
        a.Phone2 = r.S("Phone2"); a.Phone2Type = r.S("Phone2Type");
        var info = CustomerInfoJson(a);
        info["UpdateMsg"] = "Your contact information has been updated.";
        return Ok(a, info);
    }

    JsonNode UpdateDeliveryInfo(Req r)
    {
        var a = r.Account;
        if (a.IsGuest) return Err(422, NeedLogin);
        var errors = new List<string>();
        foreach (var (key, name) in new[] { ("CustomerName", "Name"), ("Addr1", "Address"), ("City", "City"), ("State", "State") })
            if (r.S(key).Length == 0) errors.Add($"{name} is required.");
        if (ZipError(r.S("Postal")) is { } z) errors.Add(z);
        errors.AddRange(PhoneErrors(r, true));
        if (r.S("ResidenceTypeName").Length == 0) errors.Add("Please select your residence type.");
        if (errors.Count > 0) return Err(422, errors);
        a.Name = r.S("CustomerName"); a.Addr1 = r.S("Addr1"); a.Addr2 = r.S("Addr2"); a.City = r.S("City"); a.State = r.S("State");
        a.Postal = r.S("Postal"); a.Phone1 = r.S("Phone1"); a.Phone1Type = r.S("Phone1Type"); a.Phone2 = r.S("Phone2"); a.Phone2Type = r.S("Phone2Type");
        a.ResidenceTypeName = r.S("ResidenceTypeName"); a.DeliveryInstructions = r.S("DeliveryInstructions");
        if (r.S("HowDidYouHear").Length > 0) a.HowDidYouHear = r.S("HowDidYouHear");
        Advance(a);
        return With(Ok(a, Dummy()), ("SuccessMessage", "Your delivery information has been saved."));
    }

    // ---------------------------------------------------------------- payment

    static string CardType(string n) =>
        n.StartsWith('4') ? "Visa"
        : Regex.IsMatch(n, "^(5[1-5]|2[2-7])") ? "MasterCard"
        : Regex.IsMatch(n, "^3[47]") ? "Amex"
        : Regex.IsMatch(n, "^(6011|65)") ? "Discover" : "Card";

    static bool Luhn(string n)
    {
        int sum = 0; bool dbl = false;
        for (int i = n.Length - 1; i >= 0; i--)
        {
            int d = n[i] - '0';
            if (dbl && (d *= 2) > 9) d -= 9;
            sum += d; dbl = !dbl;
        }
        return sum % 10 == 0;
    }

    /// <summary>Test card that the bank declines (as Stripe's test numbers do).</summary>
    public const string DeclinedCard = "4000000000000002";

    bool CardExpired(string month, string year)
    {
        if (!int.TryParse(month, out var m) || m is < 1 or > 12 || !int.TryParse(year, out var y)) return true;
        if (y < 100) y += 2000;
        return new DateTime(y, m, 1).AddMonths(1) <= State.Clock().Date;
    }

    JsonNode GetPaymentInfo(Req r)
    {
        var a = r.Account;
        if (a.IsGuest) return Err(422, NeedLogin);
        if (a.Card is not { } c) return With(Ok(a), ("Data", null), ("SuccessMessage", "No payment information on file."));
        return Ok(a, new JsonObject
        {
            ["NameOnCard"] = c.NameOnCard, ["CardNumber"] = c.Masked, ["CardType"] = c.CardType, ["ExpMonth"] = c.ExpMonth, ["ExpYear"] = c.ExpYear,
            ["Addr1"] = c.Addr1, ["Addr2"] = c.Addr2, ["City"] = c.City, ["State"] = c.State, ["Postal"] = c.Postal,
        });
    }

    JsonNode UpdatePaymentInfo(Req r)
    {
        var a = r.Account;
        if (a.IsGuest) return Err(422, NeedLogin);
        bool addressOnly = r.S("UpdateType").Equals("address", StringComparison.OrdinalIgnoreCase);
        var errors = new List<string>();
        var number = Digits(r.S("CardNumber"));
        if (!addressOnly)
        {
            if (r.S("NameOnCard").Length == 0) errors.Add("Name on card is required.");
            if (number.Length is < 13 or > 19 || !Luhn(number)) errors.Add("Invalid Card Number");
            if (CardExpired(r.S("ExpMonth"), r.S("ExpYear"))) errors.Add("Invalid card expiration date.");
            var cvv = Digits(r.S("CVV"));
            if (cvv.Length != r.S("CVV").Length || cvv.Length != (CardType(number) == "Amex" ? 4 : 3)) errors.Add("Wrong cvv number");
        }
        else if (a.Card == null) errors.Add("Please provide your card details.");
        if (r.S("Addr1").Length == 0) errors.Add("Address is required.");
        if (r.S("City").Length == 0) errors.Add("City is required.");
        if (r.S("State").Length == 0) errors.Add("State is required.");
        if (!Regex.IsMatch(r.S("Postal"), @"^\d{5}$")) errors.Add("Zip code is required.");
        if (errors.Count == 0 && !addressOnly && number == DeclinedCard) errors.Add("Your card was declined. Please use another card.");
        if (errors.Count > 0) return Err(422, errors);

        var card = addressOnly ? a.Card! : new Card
        {
            NameOnCard = r.S("NameOnCard"), Last4 = number[^4..], CardType = CardType(number),
            ExpMonth = int.Parse(r.S("ExpMonth"), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture), ExpYear = r.S("ExpYear"),
        };
        card.Addr1 = r.S("Addr1"); card.Addr2 = r.S("Addr2"); card.City = r.S("City"); card.State = r.S("State"); card.Postal = r.S("Postal");
        a.Card = card;
        if (a.Status is "Active-CC Decline" or "Hold-CC Decline") a.Status = "Active-CC Resubmit";
        Advance(a);
        return Ok(a, UserJson(r.Token, "Your payment information has been updated."));
    }

    // ---------------------------------------------------------------- notification settings

    JsonNode GetCustomerSettings(Req r) => r.Account.IsGuest ? Err(422, NeedLogin) : Ok(r.Account, new JsonObject
    {
        ["DeliveryNotificationsOn"] = r.Account.DeliveryNotificationsOn,
        ["ProductAndPromoNotificationsOn"] = r.Account.ProductAndPromoNotificationsOn,
        ["AccountAndOrderNoficationsOn"] = r.Account.AccountAndOrderNoficationsOn,
    });

    JsonNode UpdateCustomerSettings(Req r)
    {
        var a = r.Account;
        if (a.IsGuest) return Err(422, NeedLogin);
        if (r.B("DeliveryNotificationsOn") is { } d) a.DeliveryNotificationsOn = d;
        if (r.B("ProductAndPromoNotificationsOn") is { } p) a.ProductAndPromoNotificationsOn = p;
        if (r.B("AccountAndOrderNoficationsOn") is { } o) a.AccountAndOrderNoficationsOn = o;
        return Ok(a, Dummy());
    }

    // ---------------------------------------------------------------- sales reps

    JsonNode GetSalesRepInfo(Req r)
    {
        var rep = State.FindAccount(r.S("SalesRepEmail"));
        if (rep == null || !rep.Role.StartsWith("Admin-SalesRep", StringComparison.Ordinal)) return Err(422, "We could not find a sales rep with that email.");
        var env = Ok(r.Account, new JsonObject
        {
            ["SalesRepValues"] = new JsonArray(new JsonObject
            {
                ["Name"] = rep.Name, ["SalesRep"] = rep.SalesRep, ["PromoCode"] = rep.PromoCode, ["Event"] = rep.SalesEvent, ["Source"] = rep.SalesSource,
            }),
            ["SourceValues"] = new JsonArray(State.SalesSources.Select(s => (JsonNode?)new JsonObject { ["Name"] = s }).ToArray()),
            ["EventValues"] = new JsonArray(State.SalesEvents.Select(s => (JsonNode?)new JsonObject { ["Name"] = s }).ToArray()),
        });
        return With(env, ("ListName", "Sales Rep Mode"), ("HTMLAboveTitle", $"<p>Signed in as {rep.Name} ({rep.SalesRep}).</p>"));
    }

    JsonNode UpdateSalesRepInfo(Req r)
    {
        var a = r.Account;
        if (r.S("Source").Length == 0) return Err(422, "Please select the customer source type.");
        if (!State.SalesSources.Contains(r.S("Source"))) return Err(422, $"Unknown source type {r.S("Source")}.");
        a.SalesRepName = r.S("SalesRepName"); a.SalesSource = r.S("Source"); a.SalesEvent = r.S("Event");
        // a rep saving their own setup sends their name: remember it on the rep's account too
        foreach (var rep in State.Accounts.Where(x => x.Role.StartsWith("Admin-SalesRep", StringComparison.Ordinal)
                     && (x.Name == a.SalesRepName || x.PromoCode == a.SalesRepName)))
        { rep.SalesSource = a.SalesSource; rep.SalesEvent = a.SalesEvent; }
        return Ok(a, Dummy());
    }
}
