/*
 * Covers the site-wide operations: checking credentials, refusing wrong ones, migrating and
 * listing users and roles, nested categories, languages, global assets, the admin plugin page, and
 * how a placeholder renders the pages listed in a property. Most calls pass the administrator's
 * credentials. The expected role names, languages and asset files are whatever the example site is
 * set up with. The last test migrates page types with templates, creates pages from them and
 * fetches the rendered HTML over plain HTTP to see which pages were drawn.
 */
using System;
using System.Linq;
using System.ServiceModel;
using EPiServerOMAConnector.Common.BusinessLogic;
using EPiServerOMAConnector.Common.DataContracts;
using Xunit;
using static EPiServerOMAConnector.Tests.Site;

namespace EPiServerOMAConnector.Tests
{
    public class SiteTests
    {
        [Fact]
        public void ValidateUserChecksThePassword()
        {
            Assert.True(Service.ValidateUser(Admin));
            // A wrong password makes ValidateUser return false rather than fault.
            Assert.False(Service.ValidateUser(new UserCredentials { Username = "admin", Password = "wrong" }));
        }

        [Fact]
        public void WrongCredentialsAreRefused()
        {
            var wrong = new UserCredentials { Username = "admin", Password = "wrong" };

            // Other operations fault on wrong credentials; the list check below shows the refused
            // migration stored nothing.
            Assert.ThrowsAny<FaultException>(() => Service.GetUserList(wrong));
            Assert.ThrowsAny<FaultException>(() => Service.MigratePageType(wrong, new PageType { Name = Unique("Refused") }));
            // A prefix match is enough because Unique only appends to "Refused".
            Assert.DoesNotContain(Service.GetPageTypeList(Admin), t => t.Name.StartsWith("Refused"));
        }

        [Fact]
        public void MigratedUserIsListedAndCanSignIn()
        {
            string name = Unique("editor");
            Assert.True(Service.MigrateUser(Admin, new UserData { Username = name, Password = "pass-1", Email = name + "@example.com", Comment = "migrated", Active = true }));

            var users = Service.GetUserList(Admin);
            UserData user = users.Single(u => u.Username == name);
            Assert.Equal((name + "@example.com", "migrated", true), (user.Email, user.Comment, user.Active));
            // The user list must already come sorted by username in current-culture order.
            Assert.Equal(users.Select(u => u.Username).OrderBy(n => n, StringComparer.CurrentCulture), users.Select(u => u.Username));
            Assert.True(Service.ValidateUser(new UserCredentials { Username = name, Password = "pass-1" }));
            // Role names and their order come from the example site's in-memory role provider.
            Assert.Equal(new[] { "Administrators", "WebAdmins", "WebEditors" }, Service.GetRoleList(Admin).Select(r => r.RoleName));
            Assert.All(Service.GetRoleList(Admin), r => Assert.Equal("InMemoryRoles", r.ProviderName));
        }

        [Fact]
        public void CategoriesAreMigratedNestedListedAndDeleted()
        {
            Category migrated = Service.MigrateCategory(Admin, new Category { Name = Unique("Sports"), Categories = new[] { new Category { Name = Unique("Football") } }.ToList() });
            // The reply carries the nested category with the Guid the site gave it.
            Category sub = migrated.Categories.Single();

            Assert.Equal(migrated.Name, Service.GetCategory(Admin, migrated.Guid).Name);
            Assert.Equal(sub.Guid, Service.GetCategoryList(Admin).Single(c => c.Guid == migrated.Guid).Categories.Single().Guid);
            Assert.Contains(Service.GetCategoryFlatList(Admin), c => c.Guid == sub.Guid);
            // GetCategoryList gives only top-level categories with children nested inside, while
            // the flat list has every level.
            Assert.DoesNotContain(Service.GetCategoryList(Admin), c => c.Guid == sub.Guid);

            // Deleting the parent also removes its child, and GetCategory then returns null for
            // the parent's Guid.
            Service.DeleteCategory(Admin, migrated);
            Assert.Null(Service.GetCategory(Admin, migrated.Guid));
            Assert.DoesNotContain(Service.GetCategoryFlatList(Admin), c => c.Guid == sub.Guid);
        }

        [Fact]
        public void EnabledLanguagesAreListed()
        {
            // Exactly the example site's enabled languages, in this order.
            Assert.Equal(new[] { "en", "sv" }, Service.GetAllLanguages(Admin).Select(l => l.Code));
        }

        [Fact]
        public void GlobalAssetsAreKeyedByFolderPathAndServed()
        {
            // Called without credentials.
            var assets = Service.GetGlobalAssetsFolder();

            // Keys are paths below the global assets root; they are sorted here, so the order the
            // service returns them in doesn't matter.
            Assert.Equal(new[] { "/Documents/terms.txt", "/Images/Icons/dot.svg", "/Images/logo.svg" }, assets.Keys.OrderBy(k => k, StringComparer.Ordinal));
            // Each value is four "|"-separated parts: Guid, numeric id, file name, and a path that
            // can be fetched from the site.
            string[] parts = assets["/Documents/terms.txt"].Split('|');
            // The id part equals what GetPageIdByGuid gives for the Guid part.
            Assert.Equal(Service.GetPageIdByGuid(Admin, new Guid(parts[0])).ToString(), parts[1]);
            Assert.Equal("terms.txt", parts[2]);
            Assert.Contains("Terms of use", Get(parts[3]));
        }

        [Fact]
        public void AdminPageLinksToTheSitesService()
        {
            // The plugin page must link to the absolute service address built from Url.
            Assert.Contains("href=\"" + new Uri(Url, "AlvitecEpiserverConnector.svc") + "\"", Get("Plugins/AlvitecEpiserverConnector.aspx"));
        }

        [Fact]
        public void PlaceholderLoaderRendersTheListedPagesTemplates()
        {
            string name = Unique("Migrated");
            // The teaser is a user control that prints its PageID, so each rendered teaser shows
            // which page it came from.
            Guid teaserType = NewPageType(name + "Teaser", new PageTypeTemplate
            {
                Name = "Main",
                Folder = "Templates/Pages/",
                Content = "<%@ Control Language=\"C#\" CodeFile=\"[@codefile]\" Inherits=\"[@inherits]\" %><p>teaser <%= PageID %></p>"
            });
            // PlaceholderLoader takes the MainArea property's value from its ID.
            Guid landingType = NewPageType(name + "Landing", new PageTypeTemplate
            {
                Name = "Main",
                Folder = "Templates/Pages/",
                Content = "<%@ Page Language=\"C#\" CodeFile=\"[@codefile]\" Inherits=\"[@inherits]\" %>" +
                    "<%@ Register TagPrefix=\"oma\" Namespace=\"EPiServerOMAConnector9.PresentationComponents\" Assembly=\"EPiServerOMAConnector9\" %>" +
                    "<html><body><oma:PlaceholderLoader ID=\"MainArea\" runat=\"server\" /></body></html>"
            }, Definition("MainArea", PagePropertyType.String));
            Guid root = Service.GetPageSubTree(Admin, 0).Guid;
            Page first = NewPage(teaserType, root);
            Page second = NewPage(teaserType, root);
            // The list mixes a Guid and an id, so the loader has to accept both forms.
            Page landing = NewPage(landingType, root, Field("MainArea", PagePropertyType.String, first.Guid + ";" + second.Id));

            // ContentPath starts with "/", which is trimmed so the Uri stays relative to Url.
            string html = Get(Service.GetPageById(Admin, landing.Id, false).ContentPath.TrimStart('/'));

            // Both teasers must render, in the order they are listed.
            Assert.Equal(new[] { "teaser " + first.Id, "teaser " + second.Id },
                System.Text.RegularExpressions.Regex.Matches(html, @"teaser \d+").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value));
        }
    }
}
