// Stand-in for the EPiServer CMS host (no registry serves it): the service locator, links,
// site settings, security and plug-in types that the connector and its templates use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Security;
using EPiServer.Core;
using EPiServer.DataAbstraction;

namespace EPiServer.ServiceLocation
{
    public class ServiceLocator
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>
        {
            { typeof(IContentRepository), DataFactory.Instance },
            { typeof(IContentTypeRepository), new ContentTypeRepository() },
            { typeof(PageTypeRepository), new PageTypeRepository() },
            { typeof(BlockTypeRepository), new BlockTypeRepository() },
            { typeof(IPropertyDefinitionRepository), new PropertyDefinitionRepository() },
            { typeof(CategoryRepository), new CategoryRepository() },
            { typeof(ILanguageBranchRepository), new LanguageBranchRepository() },
        };

        public static ServiceLocator Current { get; } = new ServiceLocator();

        public T GetInstance<T>() => (T)_services[typeof(T)];
    }
}

namespace EPiServer.DataAccess
{
    public enum SaveAction { Save, Publish }
}

namespace EPiServer.Security
{
    [Flags]
    public enum AccessLevel { NoAccess = 0, Administer = 64 }

    public class RoleItem
    {
        public string RoleName { get; set; }
        public string ProviderName { get; set; }
    }

    public static class RoleProviderUtility
    {
        /// <summary>The roles of every role provider that the site configures.</summary>
        public static IList<RoleItem> GetAllRolesWithProviders()
        {
            var roles = new List<RoleItem>();
            foreach (RoleProvider provider in Roles.Providers)
                foreach (string role in provider.GetAllRoles())
                    roles.Add(new RoleItem { RoleName = role, ProviderName = provider.Name });
            return roles;
        }
    }
}

namespace EPiServer.Web
{
    public static class PermanentLinkUtility
    {
        public static Guid FindGuid(ContentReference contentLink) =>
            DataFactory.Instance.LanguagesOf(contentLink).Any() ? DataFactory.Instance.Get<IContent>(contentLink).ContentGuid : Guid.Empty;

        /// <summary>The empty reference (ID 0) for a Guid that the store lacks.</summary>
        public static ContentReference FindContentReference(Guid contentGuid) => DataFactory.Instance.Find(contentGuid);
    }

    public class SiteDefinition
    {
        public static SiteDefinition Current { get; } = new SiteDefinition();

        public ContentReference GlobalAssetsRoot { get; } = new ContentReference(3);
    }
}

namespace EPiServer.Web.Routing
{
    public class UrlResolver
    {
        public static UrlResolver Current { get; } = new UrlResolver();

        /// <summary>
        /// Only media get a URL here and pages give null, where EPiServer's UrlResolver gives pages
        /// their URLs too.
        /// </summary>
        public string GetUrl(ContentReference contentLink) => DataFactory.Instance.Get<MediaData>(contentLink)?.Url;
    }
}

namespace EPiServer.Web.WebControls
{
    /// <summary>Renders the named property of the current page, for migrated templates.</summary>
    public class Property : System.Web.UI.Control
    {
        public string PropertyName { get; set; }

        protected override void Render(System.Web.UI.HtmlTextWriter writer) =>
            writer.WriteEncodedText(Convert.ToString(DataFactory.Instance.CurrentPage(Context)?.Property[PropertyName]?.Value));
    }
}

namespace EPiServer.PlugIn
{
    [Flags]
    public enum PlugInArea { AdminMenu = 1, AdminConfigMenu = 2 }

    [AttributeUsage(AttributeTargets.Class)]
    public class GuiPlugInAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public PlugInArea Area { get; set; }
        public EPiServer.Security.AccessLevel RequiredAccess { get; set; }
        public string Url { get; set; }
    }
}

namespace EPiServer.Shell.WebForms
{
    public class ContentWebFormsBase : System.Web.UI.Page { }
}
