// Stand-in for the EPiServer CMS host (no registry serves it): one in-memory content store behind
// DataFactory.Instance and IContentRepository, seeded from the site's settings with the root page,
// the global block folder and the global assets root, whose media are the files of the folder
// that the setting episerver:MediaFolder names.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Security;
using EPiServer.Web;

namespace EPiServer
{
    public interface IContentRepository
    {
        T Get<T>(ContentReference contentLink) where T : IContent;
        T Get<T>(ContentReference contentLink, LanguageSelector selector) where T : IContent;
        T GetDefault<T>(ContentReference parentLink, int contentTypeID, CultureInfo language) where T : IContent;
        IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : IContent;
        ContentReference Save(IContent content, SaveAction action, AccessLevel access);
    }

    public class DataFactory : IContentRepository
    {
        public static DataFactory Instance { get; } = new DataFactory();

        // Each content id's language versions, the first being the master language.
        private readonly Dictionary<int, List<ContentData>> _versions = new Dictionary<int, List<ContentData>>();
        private int _lastId;

        private DataFactory()
        {
            // These saves must stay first and in this order, because they take ids 1, 2 and 3, the
            // fixed values of PageReference.RootPage, ContentReference.GlobalBlockFolder and
            // SiteDefinition.GlobalAssetsRoot.
            var rootType = new PageType { Name = "SysRoot" };
            ContentTypes.Save(rootType);
            Save(new PageData { Name = "Root", ContentTypeID = rootType.ID, LanguageBranch = "en" }, SaveAction.Publish);
            Save(new ContentFolder { Name = "Global blocks", ParentLink = PageReference.RootPage }, SaveAction.Publish);
            Save(new ContentFolder { Name = "Global assets", ParentLink = PageReference.RootPage }, SaveAction.Publish);
            string mediaFolder = ConfigurationManager.AppSettings["episerver:MediaFolder"];
            if (!string.IsNullOrEmpty(mediaFolder))
                AddMedia(new DirectoryInfo(mediaFolder), SiteDefinition.Current.GlobalAssetsRoot, "/" + mediaFolder.Trim('/'));
        }

        internal ContentTypeRepository ContentTypes { get; } = new ContentTypeRepository();

        private void AddMedia(DirectoryInfo folder, ContentReference parent, string url)
        {
            foreach (DirectoryInfo subfolder in folder.GetDirectories())
                AddMedia(subfolder, Save(new ContentFolder { Name = subfolder.Name, ParentLink = parent }, SaveAction.Publish), url + "/" + subfolder.Name);
            foreach (FileInfo file in folder.GetFiles())
                Save(new MediaData { Name = file.Name, ParentLink = parent, Url = url + "/" + file.Name }, SaveAction.Publish);
        }

        public T Get<T>(ContentReference contentLink) where T : IContent => Get<T>(contentLink, null);

        /// <summary>Throws, as the CMS does, when the store has no such content; null when it has none in that language.</summary>
        public T Get<T>(ContentReference contentLink, LanguageSelector selector) where T : IContent
        {
            lock (_versions)
            {
                if (!_versions.TryGetValue(contentLink.ID, out List<ContentData> versions))
                    throw new KeyNotFoundException("The store has no content with id " + contentLink.ID);
                ContentData content = selector?.LanguageBranch == null ? versions[0] : versions.FirstOrDefault(v => SameLanguage(v.LanguageBranch, selector.LanguageBranch));
                // Content of another type gives default (null) here, where EPiServer throws
                // TypeMismatchException.
                return content is T found ? found : default(T);
            }
        }

        public PageData GetPage(PageReference pageLink) => Get<PageData>(pageLink);

        public T GetDefault<T>(ContentReference parentLink, int contentTypeID, CultureInfo language) where T : IContent
        {
            ContentType contentType = ContentTypes.Load(contentTypeID);
            ContentData content = contentType is BlockType ? (ContentData)new BlockData() : new PageData();
            content.ContentTypeID = contentTypeID;
            content.ParentLink = parentLink;
            content.LanguageBranch = language.Name;
            foreach (PropertyDefinition definition in contentType.PropertyDefinitions)
                content.Property.Add(new PropertyData { Name = definition.Name, PropertyDefinitionID = definition.ID });
            return (T)(IContent)content;
        }

        public PageData CreateLanguageBranch(PageReference pageLink, LanguageSelector selector)
        {
            PageData master = GetPage(pageLink);
            var branch = GetDefault<PageData>(master.ParentLink, master.ContentTypeID, CultureInfo.GetCultureInfo(selector.LanguageBranch));
            branch.ContentLink = master.ContentLink;
            branch.ContentGuid = master.ContentGuid;
            return branch;
        }

        public IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : IContent
        {
            lock (_versions)
                return _versions.Values.Select(v => v[0]).Where(c => c.ParentLink.ID == contentLink.ID).OfType<T>().ToList();
        }

        public PageDataCollection GetChildren(PageReference pageLink)
        {
            var children = new PageDataCollection();
            children.AddRange(GetChildren<PageData>(pageLink));
            return children;
        }

        /// <summary>New content gets its id and Guid, on the saved object too; a saved language version replaces the one before; a page needs a page type, as in the CMS.</summary>
        public ContentReference Save(IContent content, SaveAction action, AccessLevel access = AccessLevel.NoAccess)
        {
            var data = (ContentData)content;
            // SaveAction and AccessLevel are ignored, so every save becomes the current version at
            // once with no rights check, where EPiServer keeps drafts apart from published
            // versions and checks rights unless NoAccess is given.
            if (data is PageData && ContentTypes.Load(data.ContentTypeID) == null)
                throw new InvalidOperationException("A page is saved only with a page type");
            lock (_versions)
            {
                if (data.ContentLink.ID == 0)
                {
                    data.ContentLink = new ContentReference(++_lastId);
                    if (data.ContentGuid == Guid.Empty)
                        data.ContentGuid = Guid.NewGuid();
                    _versions[data.ContentLink.ID] = new List<ContentData>();
                }
                List<ContentData> versions = _versions[data.ContentLink.ID];
                int index = versions.FindIndex(v => SameLanguage(v.LanguageBranch, data.LanguageBranch));
                if (index < 0)
                    versions.Add(data);
                else
                    versions[index] = data;
            }
            return data.ContentLink;
        }

        internal IEnumerable<string> LanguagesOf(ContentReference contentLink)
        {
            lock (_versions)
                return _versions.TryGetValue(contentLink.ID, out List<ContentData> versions) ? versions.Select(v => v.LanguageBranch).ToList() : new List<string>();
        }

        internal ContentReference Find(Guid contentGuid)
        {
            lock (_versions)
                return _versions.Values.FirstOrDefault(v => v[0].ContentGuid == contentGuid)?[0].ContentLink ?? ContentReference.EmptyReference;
        }

        /// <summary>The page that the request's query value id names.</summary>
        internal PageData CurrentPage(HttpContext context) =>
            int.TryParse(context?.Request.QueryString["id"], out int id) ? GetPage(new PageReference(id)) : null;

        private static bool SameLanguage(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    public class TemplatePage : System.Web.UI.Page
    {
        public PageData CurrentPage => DataFactory.Instance.CurrentPage(Context);
    }

    public class UserControlBase : System.Web.UI.UserControl
    {
        public PageData CurrentPage => DataFactory.Instance.CurrentPage(Context);
    }
}
