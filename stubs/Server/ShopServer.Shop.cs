// Stand-in for the shop's REST server: catalogue, search and filters, cart, coupons, checkout, orders, skips and reviews.
using System.Globalization;
using System.Text.Json.Nodes;

namespace EldeVia.Server;

public sealed partial class ShopServer
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>One item of the next delivery as the cart shows it.</summary>
    public sealed record NdLine(Item Item, int Qty, CartLine? Standing, bool NdOnly);

    /// <summary>What the next delivery holds: next-delivery-only quantities win over the standing order for that week.</summary>
    public List<NdLine> NextDelivery(Account a)
    {
        bool odd = IsOddWeek(NextDeliveryDate(a));
        var list = new List<NdLine>();
        foreach (var id in a.Cart.Where(l => l.Kind != "PRE").Select(l => l.ItemId).Distinct())
        {
            if (State.FindItem(id) is not { } item) continue;
            var nd = a.Cart.FirstOrDefault(l => l.ItemId == id && l.Kind == "ND");
            var so = a.Cart.FirstOrDefault(l => l.ItemId == id && l.Kind == "SO");
            bool soThisWeek = so != null && (so.Frequency == "EW" || so.IsOdd == null || so.IsOdd == odd);
            int qty = nd?.Qty ?? (soThisWeek ? so!.Qty : 0);
            if (qty > 0) list.Add(new NdLine(item, qty, so, nd != null));
        }
        return list;
    }

    public sealed record Totals(decimal SubTotal, decimal Discount, decimal Shipping, decimal Total);

    public Totals CartTotals(Account a)
    {
        decimal sub = NextDelivery(a).Sum(l => l.Item.Price * l.Qty)
                      + a.Cart.Where(l => l.Kind == "PRE").Sum(l => (State.FindItem(l.ItemId)?.Price ?? 0) * l.Qty);
        decimal discount = 0;
        if (State.Coupons.FirstOrDefault(c => c.Code.Equals(a.Coupon, StringComparison.OrdinalIgnoreCase)) is { } c && sub >= c.MinSubtotal)
            discount = Math.Min(sub, Math.Round(sub * c.Percent / 100m, 2) + c.Amount);
        decimal ship = sub == 0 || sub - discount >= State.FreeDeliveryOver ? 0 : State.DeliveryFee;
        return new Totals(sub, discount, ship, sub - discount + ship);
    }

    static string SoText(string? f) => f == "EW" ? "Weekly" : f == "EoW" ? "EOW" : "";

    int NdQty(Account a, int itemId) => a.IsGuest ? 0 : NextDelivery(a).FirstOrDefault(l => l.Item.ItemId == itemId)?.Qty ?? 0;
    int PreQty(Account a, int itemId) => a.Cart.FirstOrDefault(l => l.ItemId == itemId && l.Kind == "PRE")?.Qty ?? 0;

    (string Cat, string Sub) CategoryNames(Item i)
    {
        var top = State.Categories.FirstOrDefault(c => c.Id == i.CategoryId || c.Subs.Any(s => s.Id == i.CategoryId));
        return (top?.Name ?? "", top?.Subs.FirstOrDefault(s => s.Id == i.CategoryId)?.Name ?? "");
    }

    JsonObject ItemJson(Item i, Account a, bool detailed = false)
    {
        var (cat, sub) = CategoryNames(i);
        var so = a.Cart.FirstOrDefault(l => l.ItemId == i.ItemId && l.Kind == "SO");
        int nd = NdQty(a, i.ItemId);
        var o = new JsonObject
        {
            ["ItemId"] = i.ItemId, ["Name"] = i.Name, ["SKU"] = i.SKU, ["BrandName"] = i.BrandName,
            ["SalesCategory"] = cat, ["SalesSubCategory"] = sub,
            ["Price"] = i.Price, ["FullPrice"] = i.FullPrice, ["DiscountMsg"] = i.DiscountMsg,
            ["ImgUrl360"] = Img(i.Picture, 360), ["ImgStitchUrl"] = Img(i.Picture, 720),
            ["QtyInND"] = detailed ? nd : nd.ToString(Inv), // Item.QtyInND is a string, ItemDetails.QtyInND an int?
            ["QtyInPreOrder"] = PreQty(a, i.ItemId),
            ["NotSOEligible"] = i.NotSOEligible, ["InventoryStatusMsg"] = i.InventoryStatusMsg, ["DisableQtyIncrease"] = i.DisableQtyIncrease,
            ["PreOrderDeliveryDate"] = i.PreOrderDeliveryDate?.ToString("yyyy-MM-dd", Inv),
            ["Frequency"] = so?.Frequency ?? (nd > 0 ? "NDOnly" : null),
        };
        if (!detailed) return o;
        var reviews = i.Reviews.Concat(State.NewReviews.Where(x => x.ProductId == i.ItemId && x.ApprovalStatus == "Approved")).ToList();
        o["ShortDesc"] = i.ShortDesc; o["FullDesc"] = i.FullDesc;
        o["PageUrl"] = $"https://{State.ShopHost}/product/{i.ItemId}";
        o["ReviewRatingAvg"] = reviews.Count == 0 ? null : Math.Round(reviews.Average(x => x.Rating), 1);
        o["BrandId"] = i.BrandId;
        o["QtyChk"] = nd.ToString(Inv);
        o["SOFrequency"] = so == null ? null : SoText(so.Frequency);
        o["SOEOWIsOddWeek"] = so?.IsOdd;
        o["SOQty"] = so?.Qty;
        o["Attributes"] = new JsonArray(i.Attributes.Select(kv => (JsonNode?)new JsonObject
            { ["Name"] = kv.Key, ["Value"] = kv.Value, ["ImgURL"] = Img(kv.Key.Replace(' ', '_').ToLowerInvariant() + ".png", 48) }).ToArray());
        o["Reviews"] = new JsonArray(reviews.OrderByDescending(x => x.Date).Select(x => (JsonNode?)new JsonObject
            { ["Title"] = x.Title, ["Text"] = x.Text, ["Rating"] = x.Rating, ["Date"] = x.Date }).ToArray());
        o["RelatedItems"] = new JsonArray(i.Related.Select(State.FindItem).OfType<Item>().Select(x => (JsonNode?)ItemJson(x, a)).ToArray());
        o["Images"] = new JsonArray((JsonNode?)new JsonObject { ["ImgUrl360"] = Img(i.Picture, 360) });
        return o;
    }

    JsonArray ItemsJson(IEnumerable<Item> items, Account a) => new(items.Select(i => (JsonNode?)ItemJson(i, a)).ToArray());

    // ---------------------------------------------------------------- catalogue

    JsonNode GetSlider(Req r) => Ok(r.Account, State.Slider.Select(s => (JsonNode?)new JsonObject
    {
        ["DisplayText"] = s.DisplayText, ["ButtonText"] = s.ButtonText, ["Page"] = s.Page, ["Url"] = s.Url, ["Ref"] = s.Ref,
        ["ImgUrl200"] = Img(s.Picture, 200), ["PictureAltTag"] = s.PictureAltTag,
    }).ToArray());

    JsonNode GetTiles(Req r) => Ok(r.Account, State.Tiles.Select(t => (JsonNode?)new JsonObject
    {
        ["Id"] = t.Id, ["Name"] = t.Name, ["Msg"] = t.Msg, ["ImgUrl600"] = Img(t.Picture, 600),
        ["ItemCount"] = State.Items.Count(i => State.CategoryAndSubs(t.Id).Contains(i.CategoryId)),
    }).ToArray());

    JsonObject CategoryJson(Category c, string? parent) => new()
    {
        ["Id"] = c.Id, ["Name"] = c.Name, ["FullName"] = parent == null ? c.Name : $"{parent} > {c.Name}",
        ["ProductCount"] = State.Items.Count(i => State.CategoryAndSubs(c.Id).Contains(i.CategoryId)),
        ["Categories"] = new JsonArray(c.Subs.Select(s => (JsonNode?)CategoryJson(s, c.Name)).ToArray()),
    };

    JsonNode GetCategories(Req r) => Ok(r.Account, new JsonObject
    {
        ["Categories"] = new JsonArray(State.Categories.Select(c => (JsonNode?)CategoryJson(c, null)).ToArray()),
    });

    JsonNode GetItems(Req r)
    {
        var a = r.Account;
        var type = r.S("ListType");
        int id = r.I("ListId") ?? 0;
        IEnumerable<Item> items;
        string name = "", desc = "";
        JsonArray attribFilters = new(), catFilters = new();
        var cartIds = a.IsGuest ? new HashSet<int>() : NextDelivery(a).Select(l => l.Item.ItemId).ToHashSet();
        var inCart = a.Cart.Select(l => l.ItemId).ToHashSet();   // standing order and pre-orders too
        switch (type)
        {
            case "TopPicks":
                items = State.Items.Where(i => i.TopPick); name = "Top Picks"; desc = "Our favourites this week";
                break;
            case "Category":
                if (id == 0) { items = State.Items; name = "All Products"; break; }
                if (State.FindCategory(id) is not { } cat) return Err(422, "This category is no longer available.");
                var ids = State.CategoryAndSubs(id);
                items = State.Items.Where(i => ids.Contains(i.CategoryId)).ToList();
                name = cat.Name; desc = "{0} products";
                break;
            case "Search":
                var words = r.S("SearchString").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) return Err(422, "Please type what you are looking for.");
                items = State.Items.Where(i =>
                {
                    var (c, s) = CategoryNames(i);
                    var text = $"{i.Name} {i.BrandName} {i.ShortDesc} {c} {s}";
                    return words.All(w => text.Contains(w, StringComparison.OrdinalIgnoreCase));
                }).ToList();
                name = $"Results for \"{r.S("SearchString")}\""; desc = "{0} products found";
                break;
            case "CrossSellUpdateCart":
                var from = State.FindItem(id != 0 ? id : a.LastUpdatedItem ?? 0);
                items = (from?.Related ?? new()).Select(State.FindItem).OfType<Item>().Where(i => !cartIds.Contains(i.ItemId));
                name = "You may also like";
                break;
            case "CrossSellCart":
                items = cartIds.SelectMany(c => State.FindItem(c)!.Related).Distinct().Select(State.FindItem).OfType<Item>()
                    .Where(i => !cartIds.Contains(i.ItemId)).ToList();
                if (!items.Any()) items = State.Items.Where(i => i.TopPick && !cartIds.Contains(i.ItemId));
                name = "Don't forget";
                break;
            case "ProductSuggestions":
                items = a.RecentlyViewed.Select(State.FindItem).OfType<Item>().Where(i => !inCart.Contains(i.ItemId)).ToList();
                if (!items.Any()) items = State.Items.Where(i => i.TopPick && !inCart.Contains(i.ItemId));
                name = "Recently viewed";
                break;
            default:
                return Err(422, $"Unknown list type \"{type}\".");
        }
        var list = items.ToList();
        // filters the listing offers, then the ones the customer picked
        foreach (var attr in list.SelectMany(i => i.Attributes.Where(kv => kv.Value).Select(kv => kv.Key)).Distinct().OrderBy(x => x))
            attribFilters.Add(new JsonObject { ["Name"] = attr, ["DisplayName"] = attr, ["Id"] = attribFilters.Count + 1, ["Applied"] = false });
        if (type == "Category" && State.FindCategory(id) is { } parent)
            foreach (var s in parent.Subs.Where(s => list.Any(i => i.CategoryId == s.Id)))
                catFilters.Add(new JsonObject { ["Name"] = s.Name, ["DisplayName"] = s.Name, ["Id"] = s.Id, ["Applied"] = false });
        var picked = (r.Node("FiltersSelected") as JsonArray ?? new JsonArray()).OfType<JsonObject>()
            .SelectMany(o => o).Where(kv => kv.Value is JsonValue v && v.GetValueKind() == System.Text.Json.JsonValueKind.True).Select(kv => kv.Key).ToList();
        foreach (var f in picked)
        {
            var sub = State.AllCategories().FirstOrDefault(c => c.Name.Equals(f, StringComparison.OrdinalIgnoreCase));
            list = list.Where(i => i.Attributes.Any(kv => kv.Value && kv.Key.Equals(f, StringComparison.OrdinalIgnoreCase))
                                   || (sub != null && State.CategoryAndSubs(sub.Id).Contains(i.CategoryId))).ToList();
            foreach (var fo in attribFilters.Concat(catFilters).OfType<JsonObject>().Where(o => o["Name"]!.ToString().Equals(f, StringComparison.OrdinalIgnoreCase)))
                fo["Applied"] = true;
        }
        var data = type == "ProductSuggestions"
            ? new JsonObject { ["Items"] = ItemsJson(list, a) }
            : new JsonObject { ["Items"] = ItemsJson(list, a), ["ProductAttribFiltersAvailable"] = attribFilters, ["CategoryFiltersAvailable"] = catFilters };
        // a customer's first listing of a session (before any item) suggests the items viewed before that are not in the cart
        var suggest = false;
        if (type is "TopPicks" or "Category" or "Search" && a.Role == "Customer" && !r.Session.SuggestionsShown)
        {
            r.Session.SuggestionsShown = true;
            suggest = a.RecentlyViewed.Any(i => !inCart.Contains(i));
        }
        return With(Ok(a, data), ("ListItemCount", list.Count), ("ListName", name), ("ListDesc", string.Format(Inv, desc, list.Count)),
            ("PageUrl", type == "Category" ? $"https://{State.ShopHost}/category/{id}" : null), ("ShowProductSuggestions", suggest));
    }

    JsonNode GetItemDetails(Req r)
    {
        var a = r.Account;
        if (State.FindItem(r.I("ItemId") ?? 0) is not { } item) return Err(422, "This product is no longer available.");
        r.Session.SuggestionsShown = true;   // a session that starts on an item is not offered suggestions
        a.RecentlyViewed.Remove(item.ItemId);
        a.RecentlyViewed.Insert(0, item.ItemId);
        if (a.RecentlyViewed.Count > 10) a.RecentlyViewed.RemoveAt(10);
        return With(Ok(a, ItemJson(item, a, detailed: true)), ("PageUrl", $"https://{State.ShopHost}/product/{item.ItemId}"));
    }

    // ---------------------------------------------------------------- cart

    JsonObject CartLineJson(Item i, int qty, string freq, bool? isOdd, bool isNd)
    {
        return new JsonObject
        {
            ["ItemId"] = i.ItemId, ["Name"] = i.Name, ["SKU"] = i.SKU, ["BrandName"] = i.BrandName,
            ["Price"] = i.Price, ["FullPrice"] = i.FullPrice, ["DiscountMsg"] = i.DiscountMsg,
            ["ImgUrl80"] = Img(i.Picture, 80), ["ImgUrl360"] = Img(i.Picture, 360),
            ["Qty"] = qty.ToString(Inv), ["Frequency"] = freq, ["IsOdd"] = isOdd, ["IsND"] = isNd,
            ["NotSOEligible"] = i.NotSOEligible, ["PreOrderDeliveryDate"] = i.PreOrderDeliveryDate?.ToString("yyyy-MM-dd", Inv),
        };
    }

    public JsonObject CartJson(Account a)
    {
        var nd = NextDeliveryDate(a);
        var lines = NextDelivery(a);
        var t = CartTotals(a);
        var ndJson = new JsonArray();
        foreach (var l in lines)
        {
            var o = CartLineJson(l.Item, l.Qty, l.NdOnly || l.Standing == null ? "NDOnly" : SoText(l.Standing.Frequency), l.Standing?.IsOdd, true);
            o["SOFrequency"] = l.Standing == null ? null : SoText(l.Standing.Frequency);
            ndJson.Add(o);
        }
        var so = new JsonArray(a.Cart.Where(l => l.Kind == "SO").Select(l => (l, State.FindItem(l.ItemId))).Where(x => x.Item2 != null)
            .Select(x => (JsonNode?)CartLineJson(x.Item2!, x.l.Qty, SoText(x.l.Frequency), x.l.IsOdd, false)).ToArray());
        var pre = new JsonArray(a.Cart.Where(l => l.Kind == "PRE").Select(l => (l, State.FindItem(l.ItemId))).Where(x => x.Item2 != null)
            .Select(x =>
            {
                var o = CartLineJson(x.Item2!, x.l.Qty, "PreOrder", null, false);
                o["PreOrderDeliveryMsg"] = string.Create(Inv, $"Delivered on {x.Item2!.PreOrderDeliveryDate:dddd, MMM d}");
                return (JsonNode?)o;
            }).ToArray());
        bool skipped = a.Skips.Contains(nd);
        return new JsonObject
        {
            ["NextDelivery"] = ndJson, ["StandingOrder"] = so, ["PreOrder"] = pre,
            ["NDTitle"] = nd.ToString("dddd, MMM d", Inv),
            ["NDMessage"] = skipped ? $"Your delivery on {nd.ToString("dddd, MMM d", Inv)} is skipped."
                : lines.Count == 0 ? "Your cart is empty. Add items for your next delivery." : $"Arrives {nd.ToString("dddd, MMM d", Inv)}.",
            ["DeliveryFeeMsg"] = t.Shipping == 0 && t.SubTotal > 0 ? "Your delivery is free."
                : $"Free delivery on orders over {Money(State.FreeDeliveryOver)}.",
            ["NDIsSkipped"] = skipped, ["AppliedDiscountCode"] = a.Coupon,
            ["SubTotal"] = t.SubTotal, ["AppliedDiscount"] = t.Discount, ["ShippingTotal"] = t.Shipping, ["OrderTotal"] = t.Total,
        };
    }

    JsonNode GetCart(Req r) => Ok(r.Account, r.Account.IsGuest || r.Account.Role != "Customer" ? new JsonObject
    {
        ["NextDelivery"] = new JsonArray(), ["StandingOrder"] = new JsonArray(), ["PreOrder"] = new JsonArray(),
        ["NDMessage"] = "Log in to start your order.", ["SubTotal"] = 0m, ["AppliedDiscount"] = 0m, ["ShippingTotal"] = 0m, ["OrderTotal"] = 0m,
    } : CartJson(r.Account));

    JsonNode UpdateCart(Req r)
    {
        var a = r.Account;
        if (a.IsGuest || a.Role != "Customer") return Err(422, "Please log in to add items to your cart.");
        var type = r.S("UpdateType"); var freq = new[] { "NDOnly", "EW", "EoW", "PreOrder" }.FirstOrDefault(f => f.Equals(r.S("Frequency"), StringComparison.OrdinalIgnoreCase));
        if (type is not ("Quick" or "Full")) return Err(422, "Unknown update type.");
        if (State.FindItem(r.I("ItemId") ?? 0) is not { } item) return Err(422, "This product is no longer available.");
        if (r.I("Qty") is not { } qty || qty < 0) return Err(422, "Please check your quantity.");
        if (qty > 99) return Err(422, "Quantity cannot be more than 99.");
        if (freq is not ("NDOnly" or "EW" or "EoW" or "PreOrder")) return Err(422, "Please select a delivery frequency.");
        if (!item.Frequencies.Contains(freq))
            return Err(422, freq == "PreOrder" ? "This product cannot be pre-ordered."
                : item.Frequencies.SequenceEqual(new[] { "PreOrder" }) ? "This product is available for pre-order only."
                : "This product is not available for recurring delivery.");
        var nd = NextDeliveryDate(a);
        if (freq != "PreOrder" && a.OrderLocked) return Err(422, a.OrderLockedMsg);
        if (freq == "NDOnly" && a.Skips.Contains(nd)) return Err(422, "Your next delivery is skipped.");

        var id = item.ItemId;
        string msg;
        switch (freq)
        {
            case "NDOnly":
                a.Cart.RemoveAll(l => l.ItemId == id && l.Kind == "ND");
                if (qty > 0 || a.Cart.Any(l => l.ItemId == id && l.Kind == "SO")) a.Cart.Add(new CartLine { ItemId = id, Kind = "ND", Qty = qty });
                msg = qty > 0 ? $"{qty} in your next delivery" : "Removed from your next delivery";
                break;
            case "EW" or "EoW":
                a.Cart.RemoveAll(l => l.ItemId == id && l.Kind is "ND" or "SO");
                // a customer getting started has no delivery yet: every other week starts with their first delivery
                bool? odd = freq == "EoW" ? (a.Status.StartsWith("Get Started", StringComparison.Ordinal) ? null : r.B("IsOdd")) ?? IsOddWeek(nd) : null;
                if (qty > 0) a.Cart.Add(new CartLine { ItemId = id, Kind = "SO", Frequency = freq, Qty = qty, IsOdd = odd });
                msg = qty > 0 ? $"{qty} {(freq == "EW" ? "every week" : "every other week")}" : "Removed from your standing order";
                break;
            default:
                a.Cart.RemoveAll(l => l.ItemId == id && l.Kind == "PRE");
                if (qty > 0) a.Cart.Add(new CartLine { ItemId = id, Kind = "PRE", Qty = qty });
                msg = qty > 0 ? string.Create(Inv, $"{qty} pre-ordered for {item.PreOrderDeliveryDate:MMM d}") : "Pre-order removed";
                break;
        }
        a.LastUpdatedItem = id;
        return Ok(a, new JsonObject
        {
            ["CustomerStatus"] = a.Status, ["NDIsSkipped"] = a.Skips.Contains(nd), ["UpdateMsg"] = msg, ["UpdateQty"] = qty,
        });
    }

    JsonNode UpdateCartCoupon(Req r)
    {
        var a = r.Account;
        var code = r.S("CouponCode");
        if (r.S("UpdateType") == "Delete")
        {
            if (a.Coupon == null) return Err(422, "No coupon is applied.");
            a.Coupon = null;
            return With(Ok(a, Dummy()), ("SuccessMessage", "Coupon removed."));
        }
        if (code.Length == 0) return Err(422, "Invalid Coupon Code.");
        var c = State.Coupons.FirstOrDefault(x => x.Code.Equals(code, StringComparison.OrdinalIgnoreCase));
        if (c == null) return Err(422, "Invalid Coupon Code.");
        if (c.Expires < State.Clock().Date) return Err(422, $"Coupon {c.Code} has expired.");
        if (!a.IsGuest && c.MinSubtotal > 0 && CartTotals(a).SubTotal < c.MinSubtotal)
            return Err(422, $"Coupon {c.Code} needs an order of at least {Money(c.MinSubtotal)}.");
        a.Coupon = c.Code;
        return With(Ok(a, Dummy()), ("SuccessMessage", $"Coupon {c.Code} applied."));
    }

    // ---------------------------------------------------------------- checkout

    List<string> CheckoutErrors(Account a)
    {
        var errors = new List<string>();
        if (a.IsGuest || a.Role != "Customer") { errors.Add(NeedLogin); return errors; }
        if (NextDelivery(a).Count == 0 && !a.Cart.Any(l => l.Kind == "PRE")) errors.Add("Your cart is empty. Please add items before checking out.");
        if (a.Skips.Contains(NextDeliveryDate(a))) errors.Add("Your next delivery is skipped. Resume it in Manage Skips first.");
        if (!HasDeliveryInfo(a)) errors.Add("Please provide your delivery information.");
        else if (ZipError(a.Postal ?? "") is { } z) errors.Add(z);
        if (a.Card == null) errors.Add("Please provide your payment information.");
        else if (CardExpired(a.Card.ExpMonth, a.Card.ExpYear)) errors.Add("Your card has expired. Please update your payment information.");
        return errors;
    }

    JsonNode UpdateCartCheckout(Req r)
    {
        var a = r.Account;
        if (a.IsGuest) return Err(422, NeedLogin);
        if (NextDelivery(a).Count == 0 && !a.Cart.Any(l => l.Kind == "PRE")) return Err(422, "Your cart is empty. Please add items before checking out.");
        a.CheckoutStarted = true;
        return Ok(a, Dummy());
    }

    JsonNode GetConfirmation(Req r)
    {
        var a = r.Account;
        var env = Ok(a, new JsonObject { ["Title"] = State.Confirmation.Title, ["SalesSource"] = a.SalesSource, ["SalesEvent"] = a.SalesEvent });
        return With(env, ("ListName", "Confirm Your Order"), ("HTMLAboveTitle", $"<p>{State.Confirmation.Terms}</p>"));
    }

    JsonNode ValidateConfirm(Req r)
    {
        var errors = CheckoutErrors(r.Account);
        return errors.Count > 0 ? Err(422, errors) : Ok(r.Account, Dummy());
    }

    /// <summary>Places the order: the next delivery (and pre-orders) become an invoice in order history.</summary>
    JsonNode UpdateConfirm(Req r)
    {
        var a = r.Account;
        var errors = CheckoutErrors(a);
        if (errors.Count > 0) return Err(422, errors);
        var nd = NextDeliveryDate(a);
        var t = CartTotals(a);
        var order = new Order
        {
            Id = Math.Max(6000, State.Accounts.SelectMany(x => x.Orders).Select(o => o.Id).DefaultIfEmpty(0).Max()) + 1,
            Type = "Invoice", Date = nd, Amount = t.Total, Coupon = a.Coupon,
            Lines = NextDelivery(a).Select(l => new OrderLine { Name = l.Item.Name, Qty = l.Qty, LineTotal = l.Item.Price * l.Qty })
                .Concat(a.Cart.Where(l => l.Kind == "PRE").Select(l => State.FindItem(l.ItemId)!).Select(i =>
                    new OrderLine { Name = $"{i.Name} (pre-order)", Qty = PreQty(a, i.ItemId), LineTotal = i.Price * PreQty(a, i.ItemId) })).ToList(),
        };
        if (t.Discount > 0) order.Lines.Add(new OrderLine { Name = $"Coupon {a.Coupon}", Qty = 1, LineTotal = -t.Discount });
        if (t.Shipping > 0) order.Lines.Add(new OrderLine { Name = "Delivery fee", Qty = 1, LineTotal = t.Shipping });
        a.Orders.Add(order);
        a.Cart.RemoveAll(l => l.Kind is "ND" or "PRE");
        a.Coupon = null;
        a.CheckoutStarted = false;
        a.LastOrderedDelivery = nd;
        if (a.Status.StartsWith("Get Started", StringComparison.Ordinal)) a.Status = "Pending-Review";
        a.Notifications.Add(new Push
        {
            Id = a.Notifications.Select(p => p.Id).DefaultIfEmpty(0).Max() + 1, Date = State.Clock(), Channel = "Order",
            Title = $"Order #{order.Id} confirmed", Body = string.Create(Inv, $"Your delivery of {nd:dddd, MMM d} totals {Money(order.Amount)}."),
            Link = $"https://{State.ShopHost}/orderdetails/{order.Id}", AppPage = "OrderDetailsPage", EntityId = order.Id,
        });
        return With(Ok(a, Dummy()), ("SuccessMessage", string.Create(Inv, $"Thank you! Order #{order.Id} is confirmed for {nd:dddd, MMM d}.")));
    }

    // ---------------------------------------------------------------- orders

    JsonNode GetOrderHistory(Req r)
    {
        var a = r.Account;
        if (a.IsGuest) return Err(422, NeedLogin);
        var from = DateTime.TryParseExact(r.S("FromDate"), "MM/dd/yyyy", Inv, DateTimeStyles.None, out var f) ? f : State.Clock().Date.AddMonths(-3);
        var rows = a.Orders.Where(o => o.Date >= from).OrderByDescending(o => o.Date).ThenByDescending(o => o.Id)
            .Select(o => (JsonNode?)new JsonObject { ["Id"] = o.Id, ["Type"] = o.Type, ["Date"] = o.Date.ToString("yyyy-MM-dd", Inv), ["Amount"] = o.Amount }).ToArray();
        return With(Ok(a, rows), ("ListName", "Order History"), ("ListDesc", string.Create(Inv, $"Since {from:MMM d, yyyy}")));
    }

    JsonNode GetOrderHistoryDetails(Req r)
    {
        var a = r.Account;
        if (a.IsGuest) return Err(422, NeedLogin);
        var o = a.Orders.FirstOrDefault(x => x.Id == (r.I("Id") ?? -1));
        if (o == null) return Err(422, "We could not find that order.");
        return Ok(a, new JsonObject
        {
            ["Type"] = o.Type, ["Date"] = o.Date.ToString("yyyy-MM-dd", Inv), ["Total"] = o.Amount,
            ["Items"] = new JsonArray(o.Lines.Select(l => (JsonNode?)new JsonObject { ["Name"] = l.Name, ["Qty"] = l.Qty, ["LineTotal"] = l.LineTotal }).ToArray()),
        });
    }

    // ---------------------------------------------------------------- skips

    JsonNode GetDeliverySkips(Req r)
    {
        var a = r.Account;
        if (a.IsGuest) return Err(422, NeedLogin);
        var nd = NextDeliveryDate(a);
        var rows = a.Skips.Where(d => d >= State.Clock().Date).OrderBy(d => d).Select(d => (JsonNode?)new JsonObject
        {
            ["SkipDate"] = d.ToString("yyyy-MM-dd", Inv),
            ["SkipMessage"] = d == nd && a.OrderLocked ? "This delivery is being packed and can't be resumed." : "",
        }).ToArray();
        return With(Ok(a, rows), ("ListName", "Manage Delivery Skips"));
    }

    JsonNode UpdateDeliverySkips(Req r)
    {
        var a = r.Account;
        if (a.IsGuest) return Err(422, NeedLogin);
        if (!DateTime.TryParseExact(r.S("SkipDate"), "yyyy-MM-dd", Inv, DateTimeStyles.None, out var date)) return Err(422, "Please pick a delivery date.");
        if (date.DayOfWeek != a.DeliveryDay) return Err(422, $"Your deliveries come on {a.DeliveryDay}s. Please pick a {a.DeliveryDay}.");
        if (date <= State.Clock().Date) return Err(422, "Only future deliveries can be skipped or resumed.");
        if (date == NextDeliveryDate(a) && a.OrderLocked) return Err(422, a.OrderLockedMsg);
        switch (r.S("UpdateType"))
        {
            case "Create":
                if (a.Skips.Contains(date)) return Err(422, "This delivery is already skipped.");
                a.Skips.Add(date);
                return With(Ok(a, Dummy()), ("SuccessMessage", string.Create(Inv, $"Your delivery on {date:dddd, MMM d} is skipped.")));
            case "Delete":
                if (!a.Skips.Remove(date)) return Err(422, "This delivery is not skipped.");
                return With(Ok(a, Dummy()), ("SuccessMessage", string.Create(Inv, $"Your delivery on {date:dddd, MMM d} is back on.")));
            default:
                return Err(422, "Unknown update type.");
        }
    }

    // ---------------------------------------------------------------- reviews

    JsonNode UpdateProductReview(Req r)
    {
        var a = r.Account;
        if (a.IsGuest) return Err(422, "Please log in to write a review.");
        var errors = new List<string>();
        var item = State.FindItem(r.I("ProductId") ?? 0);
        if (item == null) errors.Add("This product is no longer available.");
        if (r.S("Title").Length == 0) errors.Add("Review title is required.");
        if (r.S("ReviewText").Length == 0) errors.Add("Review text is required.");
        if (!decimal.TryParse(r.S("Rating"), NumberStyles.Number, Inv, out var rating) || rating < 1 || rating > 5) errors.Add("Please rate the product from 1 to 5 stars.");
        if (errors.Count > 0) return Err(422, errors);
        var review = new Review
        {
            Id = State.Items.Sum(i => i.Reviews.Count) + State.NewReviews.Count + 1, ProductId = item!.ItemId, Author = a.Email,
            Title = r.S("Title"), Text = r.S("ReviewText"), Rating = rating, Date = State.Clock().ToString("yyyy-MM-dd", Inv), ApprovalStatus = "Approved",
        };
        State.NewReviews.Add(review);
        return With(Ok(a, Dummy()), ("ProductReviewMessage", "Thank you! Your review has been posted."));
    }

    JsonNode GetProductReviews(Req r) => Ok(r.Account, State.NewReviews.Where(x => x.Author == r.Account.Email).Select(x => (JsonNode?)new JsonObject
    {
        ["Id"] = x.Id, ["ProductId"] = x.ProductId, ["Date"] = x.Date, ["Title"] = x.Title, ["ReviewText"] = x.Text, ["Rating"] = x.Rating,
        ["ProductName"] = State.FindItem(x.ProductId)?.Name, ["ApprovalStatus"] = x.ApprovalStatus,
    }).ToArray());
}
