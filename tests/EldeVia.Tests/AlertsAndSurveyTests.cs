/*
 * Drives the Alerts tab end to end through AppRun. Each test starts a fresh app and server, logs
 * Jane in from the Alerts tab and acts on the device by visible text. It then checks both the
 * screen text and the records the server keeps. The Alert helper reads a notification by id
 * straight from Jane's account, so read and deleted flags are checked where the server stores
 * them, not only through the badge. Links inside an alert are driven with Follow, and the server's
 * request log shows whether the app asked the server to resolve a link. Survey answers are checked
 * in the raw JSON the server stored.
 */
using System;
using System.Linq;
using EldeVia.Device;
using Xunit;

namespace EldeVia.Tests
{
    // The Alerts tab (read, unread, delete; the tab badge), an alert's details and the web view with
    // its links, and the survey an alert opens.
    public class AlertsAndSurveyTests
    {
        /// <summary>
        /// Jane's account holds the alerts used below: id 1 is the pre-order notice, id 2 the
        /// delivery survey and id 3 the winter-recipes blog post.
        /// </summary>
        const string Jane = "jane.doe@example.com";

        // A guest who taps the Alerts tab is asked to log in, and lands back on the alerts.
        static EldeVia.Server.Push Alert(AppRun app, int id) => app.Server.State.FindAccount(Jane).Notifications.Single(p => p.Id == id);

        [Fact]
        public void Customer_reads_unreads_and_deletes_alerts_and_the_tab_badge_follows()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn(fromTab: "Alerts");
            var screen = device.Screen();
            Assert.Contains("page: AlertsPage", screen);
            Assert.Contains("badges: Alerts 3", screen);
            Assert.Contains("Winter recipes from the farm", screen);

            // The badge counts unread alerts. It starts at 3; reading alert 1 and deleting the
            // unread alert 2 each take one off, leaving 1, and marking alert 1 unread again brings
            // it back to 2.
            device.Hold("Holiday pre-orders are open", "Read");
            device.Hold("How was your delivery?", "Delete");
            screen = device.Screen();
            Assert.Contains("badges: Alerts 1", screen);
            Assert.DoesNotContain("How was your delivery?", screen);
            // Both actions reach the server: the flags are read back from the account, not from
            // the screen.
            Assert.True(Alert(app, 1).MarkedAsRead);
            Assert.True(Alert(app, 2).Deleted);

            device.Hold("Holiday pre-orders are open", "Unread");
            Assert.Contains("badges: Alerts 2", device.Screen());
            Assert.False(Alert(app, 1).MarkedAsRead);
        }

        [Fact]
        public void Blog_alert_opens_its_details_and_an_https_shop_link_in_it_opens_the_product()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn(fromTab: "Alerts");

            // Opening an alert's details marks it read by itself, so the badge drops from 3 to 2
            // without any Hold action.
            device.Tap("Winter recipes from the farm");
            var screen = device.Screen();
            Assert.Contains("page: AlertsDetailsPage", screen);
            Assert.Contains("web https://www.farmshop.example/blog/winter-recipes", screen);
            Assert.Contains("badges: Alerts 2", screen);
            Assert.True(Alert(app, 3).MarkedAsRead);

            // A https link to one of the shop's product pages opens that product inside the Alerts
            // tab, which stays selected.
            device.Follow("https://www.farmshop.example/product/202");
            screen = device.Screen();
            Assert.Contains("page: ItemDetailsPage \"Holiday Stollen\"", screen);
            Assert.Contains("tabs: Home | Shop | *Alerts | Cart | More", screen);
            // The app asked the server to resolve the link with a GetNavigation request made for
            // Jane.
            Assert.Contains("GetNavigation " + Jane, app.Server.State.RequestLog);
        }

        [Fact]
        public void Each_shop_link_tapped_in_an_alert_opens_its_product_and_the_alerts_tab_pops_back_to_the_alerts()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn(fromTab: "Alerts");
            device.Tap("Winter recipes from the farm");
            device.Follow("https://www.farmshop.example/product/202");
            // Back returns to the alert's details, so the second link is followed from there.
            device.Back();

            device.Follow("https://www.farmshop.example/product/103");
            Assert.Contains("page: ItemDetailsPage \"Aged Cheddar, 8 oz\"", device.Screen());

            // Tapping the already selected Alerts tab pops past the product page and the details
            // page, back to the list.
            device.Tap("Alerts");
            Assert.Contains("page: AlertsPage", device.Screen());
        }

        // InterceptCommand takes over the links tapped in an alert's details; only https ones lead anywhere.
        [Fact]
        public void Https_link_off_the_shop_site_opens_the_web_view_page_and_CLOSE_closes_it()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn(fromTab: "Alerts");
            device.Tap("Winter recipes from the farm");

            // Follow a https link whose host is not the shop's.
            device.Follow("https://www.example.org/recipes");
            var screen = device.Screen();
            Assert.Contains("page: WebViewPage", screen);
            Assert.Contains("web https://www.example.org/recipes", screen);

            // CLOSE drops the web view, and the details page underneath still shows the blog post
            // it loaded.
            device.Tap("CLOSE");
            screen = device.Screen();
            Assert.Contains("page: AlertsDetailsPage", screen);
            Assert.Contains("web https://www.farmshop.example/blog/winter-recipes", screen);
        }

        [Fact]
        public void Http_link_in_an_alert_is_taken_over_and_goes_nowhere()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn(fromTab: "Alerts");
            device.Tap("Winter recipes from the farm");

            // Same product path as in the tests above, but over http.
            device.Follow("http://www.farmshop.example/product/202");

            var screen = device.Screen();
            Assert.Contains("page: AlertsDetailsPage", screen);
            Assert.Contains("web https://www.farmshop.example/blog/winter-recipes", screen);
            // With no GetNavigation request, the link is dropped in the app before the server is
            // asked anything.
            Assert.DoesNotContain("GetNavigation " + Jane, app.Server.State.RequestLog);
        }

        [Fact]
        public void Customer_answers_the_survey_page_by_page_and_submits_it()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn(fromTab: "Alerts");

            // The survey alert opens SurveyPg, which shows one question per page.
            device.Tap("How was your delivery?");
            var screen = device.Screen();
            Assert.Contains("page: SurveyPg", screen);
            Assert.Contains("label How was your last delivery?", screen);
            device.Tap("Great");
            device.Tap("Next");
            Assert.Contains("label Would you recommend us to a friend?", device.Screen());
            device.Tap("Yes");
            device.Tap("Submit");

            screen = device.Screen();
            Assert.Contains("label Thank you!", screen);
            // Single shows that exactly one result was stored for Jane, holding the answers from
            // both pages.
            var result = app.Server.State.SurveyResults.Single(r => r.Email == Jane).Result.GetRawText();
            Assert.Contains("\"type\":\"Delivery\"", result);
            // The stored result names the survey type and ties back to the alert it came from (id
            // 2).
            Assert.Contains("\"pushNotificationId\":2", result);
            Assert.Contains("{\"answer\":\"Great\"", result);
            Assert.Contains("{\"answer\":\"Yes\"", result);
            // Answering the survey also marks its alert read.
            Assert.True(Alert(app, 2).MarkedAsRead);

            // Done leaves the thank-you page straight for the alert list.
            device.Tap("Done");
            Assert.Contains("page: AlertsPage", device.Screen());
        }

        [Fact]
        public void Contact_us_link_on_a_survey_page_opens_contact_us()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn(fromTab: "Alerts");
            device.Tap("How was your delivery?");
            // The negative answer comes with a free-text entry and leads to a different next
            // question than the Great path above.
            device.Tap("Something was wrong");
            device.Type("edit", "The milk was warm");
            device.Tap("Next");
            Assert.Contains("label May we contact you?", device.Screen());

            // The contact-us link is on a different host than the product links, yet it opens the
            // app's own Contact Us page inside the Alerts tab.
            device.Follow("https://www.farmstore.example/contactus");

            var screen = device.Screen();
            Assert.Contains("page: ContactUsPage", screen);
            Assert.Contains("tabs: Home | Shop | *Alerts | Cart | More", screen);
        }

        [Fact]
        public void Survey_page_submitted_without_an_answer_shows_its_no_selection_error()
        {
            using var app = AppRun.Start();
            var device = app.Device;
            app.LogIn(fromTab: "Alerts");
            device.Tap("How was your delivery?");

            // Next is tapped with no answer picked.
            device.Tap("Next");

            var screen = device.Screen();
            Assert.Contains("label Please pick an answer.", screen);
            Assert.Contains("label How was your last delivery?", screen);
            // The unanswered page produced no stored survey result.
            Assert.Empty(app.Server.State.SurveyResults);
        }

        [Fact]
        public void Survey_alert_without_a_survey_link_says_the_type_is_unknown()
        {
            using var app = AppRun.Start();
            // The alert is added before LogIn so that the list loaded after login includes it. It
            // names the survey page but carries no survey link, so the app cannot tell the survey
            // type.
            app.Server.State.FindAccount(Jane).Notifications.Add(new EldeVia.Server.Push
            { Id = 9, Date = DateTime.Now, Title = "Quick question", Body = "One tap.", Channel = "Survey", AppPage = "SurveyPg" });
            var device = app.Device;
            app.LogIn(fromTab: "Alerts");

            device.Tap("Quick question");

            // The message comes as an alert with an empty title, matched exactly as the app words
            // it.
            Assert.Contains("alert:  | Sorry, Could not determine Suvey Type.", device.Screen());
            // The app gives up before asking the server for any survey.
            Assert.DoesNotContain(app.Server.State.RequestLog, l => l.StartsWith("GetSurvey"));
        }
    }
}
