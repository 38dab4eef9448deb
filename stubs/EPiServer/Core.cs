// Stand-in for the EPiServer CMS host (no registry serves it): the content types the connector
// reads and writes, kept by the in-memory store in DataFactory.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace EPiServer.Core
{
    /// <summary>
    /// Unlike EPiServer's ContentReference, which compares by value, this one keeps reference
    /// equality, so two references with the same ID are not Equal and only their ID values match.
    /// </summary>
    public class ContentReference
    {
        public static readonly ContentReference EmptyReference = new ContentReference(0);
        /// <summary>
        /// GlobalBlockFolder, like PageReference.RootPage below, is a fixed id here, where
        /// EPiServer reads both from the site's settings.
        /// </summary>
        public static readonly ContentReference GlobalBlockFolder = new ContentReference(2);

        public ContentReference(int id) { ID = id; }

        public int ID { get; }

        public PageReference ToPageReference() => new PageReference(ID);

        public override string ToString() => ID.ToString();
    }

    public class PageReference : ContentReference
    {
        public static readonly PageReference RootPage = new PageReference(1);

        public PageReference(int id) : base(id) { }

        public PageReference(string id) : base(int.Parse(id)) { }
    }

    public class LanguageSelector
    {
        public LanguageSelector(string languageBranch) { LanguageBranch = languageBranch; }

        public string LanguageBranch { get; }
    }

    public interface IContent
    {
        string Name { get; set; }
        ContentReference ContentLink { get; set; }
        Guid ContentGuid { get; set; }
    }

    /// <summary>Content with the properties of its type's definitions, one object a language.</summary>
    public class ContentData : IContent
    {
        public string Name { get; set; }
        public ContentReference ContentLink { get; set; } = ContentReference.EmptyReference;
        public Guid ContentGuid { get; set; }
        public ContentReference ParentLink { get; set; } = ContentReference.EmptyReference;
        public int ContentTypeID { get; set; }
        public string LanguageBranch { get; set; }
        public PropertyDataCollection Property { get; set; } = new PropertyDataCollection();

        public ContentData CreateWritableClone()
        {
            var clone = (ContentData)MemberwiseClone();
            clone.Property = new PropertyDataCollection();
            if (clone is PageData page)
                page.Category = new CategoryList(page.Category);
            foreach (PropertyData property in Property)
                clone.Property.Add(new PropertyData { Name = property.Name, Value = property.Value, PropertyDefinitionID = property.PropertyDefinitionID });
            return clone;
        }
    }

    public class PageData : ContentData
    {
        public string PageName => Name;
        public PageReference PageLink => ContentLink.ToPageReference();
        public Guid PageGuid => ContentGuid;
        public int PageTypeID => ContentTypeID;
        public string PageTypeName => DataFactory.Instance.ContentTypes.Load(ContentTypeID)?.Name;
        public string URLSegment { get; set; }
        public CategoryList Category { get; set; } = new CategoryList();

        public IEnumerable<string> PageLanguages => DataFactory.Instance.LanguagesOf(ContentLink);

        /// <summary>The page type's template with the page's id as the query value id.</summary>
        public string LinkURL => (DataFactory.Instance.ContentTypes.Load(ContentTypeID) as DataAbstraction.PageType)?.FileName + "?id=" + ContentLink.ID;
    }

    public class PageDataCollection : List<PageData> { }

    public class BlockData : ContentData { }

    public class ContentFolder : ContentData { }

    public class MediaData : ContentData
    {
        public string Url { get; set; }
    }

    public class CategoryList : List<int>
    {
        public CategoryList() { }

        public CategoryList(IEnumerable<int> categories) : base(categories) { }
    }

    public class PropertyData
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public int PropertyDefinitionID { get; set; }

        /// <summary>The store keeps only the properties of the type's definitions.</summary>
        public bool IsPropertyData => true;
    }

    public class PropertyDataCollection : List<PropertyData>
    {
        public PropertyData this[string name] => this.FirstOrDefault(p => p.Name == name);
    }

    public class ContentArea
    {
        public IList<ContentAreaItem> Items { get; } = new List<ContentAreaItem>();

        /// <summary>The items' content ids, separated by ';'.</summary>
        public override string ToString() => string.Join(";", Items.Select(item => item.ContentLink.ID));
    }

    public class ContentAreaItem
    {
        public ContentReference ContentLink { get; set; }
    }
}
