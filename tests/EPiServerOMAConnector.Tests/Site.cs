/*
 * Holds what every test class shares: the site address, taken from SITE_URL or a local default,
 * the example site's folder on disk, and one service channel. The channel is opened in the static
 * constructor before any test uses it. Helpers build page types, definitions, fields and pages
 * through that channel with the site's administrator. Unique appends random characters to names,
 * so objects made by parallel tests or on a reused site stay apart. NewPageType migrates a type
 * and then looks it up by name to get its Guid.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.ServiceModel;
using EPiServerOMAConnector.Common;
using EPiServerOMAConnector.Common.BusinessLogic;
using EPiServerOMAConnector.Common.DataContracts;

namespace EPiServerOMAConnector.Tests
{
    /// <summary>
    /// The example site that tests/run.sh starts, called as a migration client calls it, with the
    /// administrator of its web.config.
    /// </summary>
    static class Site
    {
        /// <summary>
        /// The default keeps its trailing slash because paths are resolved with new Uri(Url, path);
        /// without the slash the last path segment would be replaced.
        /// </summary>
        public static readonly Uri Url = new Uri(Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080/");
        /// <summary>
        /// Goes five levels up from the test output directory, then into the example site, whose
        /// template files TypeTests reads.
        /// </summary>
        public static readonly string Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../example/site"));
        /// <summary>
        /// MaxReceivedMessageSize is raised so large replies, such as type lists or the page tree,
        /// aren't refused by the binding's default limit.
        /// </summary>
        public static readonly IEPiServerOMAService Service = new ChannelFactory<IEPiServerOMAService>(
            new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue }, new EndpointAddress(new Uri(Url, "AlvitecEpiserverConnector.svc"))).CreateChannel();
        // Opened before the tests call it from several threads at once.
        static Site() => ((IClientChannel)Service).Open();

        public static readonly UserCredentials Admin = new UserCredentials { Username = "admin", Password = "admin-secret" };

        /// <summary>
        /// Adds the first eight hex characters of a new Guid, so "Article" becomes "Article" plus
        /// eight characters.
        /// </summary>
        public static string Unique(string name) => name + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Blocks on Result and uses a new HttpClient for each call.
        /// </summary>
        public static string Get(string path) => new HttpClient().GetStringAsync(new Uri(Url, path)).Result;

        /// <summary>
        /// The Guid is found by name after migrating; Single throws if the name isn't unique on the
        /// site.
        /// </summary>
        public static Guid NewPageType(string name, PageTypeTemplate template, params PageTypeDefinition[] definitions)
        {
            Service.MigratePageType(Admin, new PageType { Name = name, Template = template, PageDefinitions = definitions.ToList() });
            return Service.GetPageTypeList(Admin).Single(t => t.Name == name).Guid;
        }

        /// <summary>
        /// Each definition gets a fresh Guid and uses its name as the caption.
        /// </summary>
        public static PageTypeDefinition Definition(string name, PagePropertyType elementType) =>
            new PageTypeDefinition { Name = name, Caption = name, ElementType = (int)elementType, Guid = Guid.NewGuid() };

        /// <summary>
        /// Fields carry the type as its number in text, unlike the int on definitions.
        /// </summary>
        public static PageField Field(string name, PagePropertyType elementType, string value) =>
            new PageField { Name = name, ElementType = ((int)elementType).ToString(), Value = value };

        /// <summary>
        /// Duplicate field names throw in ToDictionary before any call; pages are always created in
        /// "en".
        /// </summary>
        public static Page NewPage(Guid pageTypeGuid, Guid parentGuid, params PageField[] fields) =>
            Service.CreatePage(Admin, new Page { Name = Unique("Page"), PageTypeGuid = pageTypeGuid, ParentGuid = parentGuid, LanguageCode = "en", Properties = fields.ToDictionary(f => f.Name) });
    }
}
