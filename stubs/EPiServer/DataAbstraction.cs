// Stand-in for the EPiServer CMS host (no registry serves it): content types, property
// definitions, categories and languages, kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;

namespace EPiServer.DataAbstraction
{
    public class ContentType
    {
        internal static readonly List<ContentType> Saved = new List<ContentType>();

        public int ID { get; set; }
        public Guid GUID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int SortOrder { get; set; }
        public SnapshotList<PropertyDefinition> PropertyDefinitions { get; } = new SnapshotList<PropertyDefinition>();
    }

    public class PageType : ContentType
    {
        public string FileName { get; set; }
    }

    public class BlockType : ContentType { }

    public interface IContentTypeRepository
    {
        ContentType Load(Guid guid);
        IEnumerable<ContentType> List();
    }

    public class ContentTypeRepository<T> where T : ContentType
    {
        public T Load(int id) => List().FirstOrDefault(t => t.ID == id);

        public T Load(Guid guid) => List().FirstOrDefault(t => t.GUID == guid);

        public T Load(string name) => List().FirstOrDefault(t => t.Name == name);

        public IEnumerable<T> List()
        {
            lock (ContentType.Saved)
                return ContentType.Saved.OfType<T>().ToList();
        }

        /// <summary>A new type gets its id, and a Guid when it has none.</summary>
        public void Save(T contentType)
        {
            lock (ContentType.Saved)
            {
                // Saving a type that already has an ID returns at once here, where EPiServer
                // writes the changes to its database; edits still show only because the saved
                // object itself stays in the list.
                if (contentType.ID != 0)
                    return;
                contentType.ID = ContentType.Saved.Count + 1;
                if (contentType.GUID == Guid.Empty)
                    contentType.GUID = Guid.NewGuid();
                ContentType.Saved.Add(contentType);
            }
        }
    }

    public class ContentTypeRepository : ContentTypeRepository<ContentType>, IContentTypeRepository { }

    public class PageTypeRepository : ContentTypeRepository<PageType> { }

    public class BlockTypeRepository : ContentTypeRepository<BlockType> { }

    public enum DefaultValueType { Inherit }

    public class PropertyDefinition
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string EditCaption { get; set; }
        public string HelpText { get; set; }
        public string DefaultValue { get; set; }
        public DefaultValueType DefaultValueType { get; set; }
        public Guid SettingsID { get; set; }
        public int ContentTypeID { get; set; }
        public PropertyDefinitionType Type { get; set; }
        public TabDefinition Tab { get; set; }
        public bool IsDynamicProperty { get; set; }
    }

    public class PropertyDefinitionType
    {
        public int ID { get; set; }
        public string TypeName { get; set; }

        /// <summary>A type given by its id alone is one of the host's own; a named one is custom.</summary>
        public bool IsSystemType() => string.IsNullOrEmpty(TypeName);
    }

    public class TabDefinition
    {
        public int ID { get; set; }
    }

    public interface IPropertyDefinitionRepository
    {
        void Save(PropertyDefinition propertyDefinition);
        PropertyDefinition Load(int id);
    }

    public class PropertyDefinitionRepository : IPropertyDefinitionRepository
    {
        private readonly Dictionary<int, PropertyDefinition> _definitions = new Dictionary<int, PropertyDefinition>();

        public void Save(PropertyDefinition propertyDefinition)
        {
            lock (_definitions)
            {
                if (propertyDefinition.ID == 0)
                    propertyDefinition.ID = _definitions.Count + 1;
                _definitions[propertyDefinition.ID] = propertyDefinition;
            }
        }

        public PropertyDefinition Load(int id)
        {
            lock (_definitions)
                return _definitions.TryGetValue(id, out PropertyDefinition definition) ? definition : null;
        }
    }

    public class Category
    {
        public Category(Category parent, string name)
        {
            Parent = parent;
            Name = name;
        }

        public int ID { get; internal set; }
        public Guid GUID { get; internal set; }
        public string Name { get; set; }
        public Category Parent { get; }
        public SnapshotList<Category> Categories { get; } = new SnapshotList<Category>();
    }

    public class CategoryRepository
    {
        /// <summary>
        /// The root is never added to _saved, so it keeps ID 0 and an empty GUID and neither Get
        /// finds it, where EPiServer's root is a stored category with its own id.
        /// </summary>
        private readonly Category _root = new Category(null, "Root");
        private readonly List<Category> _saved = new List<Category>();

        public Category GetRoot() => _root;

        public Category Get(int id)
        {
            lock (_saved)
                return _saved.FirstOrDefault(c => c.ID == id);
        }

        public Category Get(Guid guid)
        {
            lock (_saved)
                return _saved.FirstOrDefault(c => c.GUID == guid);
        }

        /// <summary>A new category gets its id and Guid and joins its parent's categories.</summary>
        public void Save(Category category)
        {
            lock (_saved)
            {
                if (category.ID != 0)
                    return;
                category.ID = _saved.Count == 0 ? 1 : _saved.Max(c => c.ID) + 1;
                category.GUID = Guid.NewGuid();
                _saved.Add(category);
                category.Parent.Categories.Add(category);
            }
        }

        /// <summary>Deletes the category with its subcategories.</summary>
        public void Delete(Category category)
        {
            lock (_saved)
            {
                category.Parent.Categories.Remove(category);
                var deleted = new List<Category> { category };
                for (int i = 0; i < deleted.Count; i++)
                    deleted.AddRange(deleted[i].Categories);
                _saved.RemoveAll(deleted.Contains);
            }
        }
    }

    /// <summary>
    /// A list that readers enumerate as a copy, so that a request that adds to a type or a
    /// category does not disturb another that reads it.
    /// </summary>
    public class SnapshotList<T> : IEnumerable<T>
    {
        private readonly List<T> _items = new List<T>();

        public void Add(T item)
        {
            lock (_items)
                _items.Add(item);
        }

        public void Remove(T item)
        {
            lock (_items)
                _items.Remove(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (_items)
                return _items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class LanguageBranch
    {
        public int ID { get; set; }
        public string LanguageID { get; set; }
        public string Name { get; set; }
    }

    public interface ILanguageBranchRepository
    {
        IList<LanguageBranch> ListEnabled();
    }

    /// <summary>The enabled languages are the codes of the site's setting episerver:EnabledLanguages.</summary>
    public class LanguageBranchRepository : ILanguageBranchRepository
    {
        /// <summary>
        /// An absent setting gives only en, IDs are list positions starting at 1, and an unknown
        /// code throws from GetCultureInfo, where EPiServer lists the branches enabled in its
        /// database.
        /// </summary>
        public IList<LanguageBranch> ListEnabled() =>
            (ConfigurationManager.AppSettings["episerver:EnabledLanguages"] ?? "en").Split(',')
                .Select((code, index) => new LanguageBranch { ID = index + 1, LanguageID = code.Trim(), Name = CultureInfo.GetCultureInfo(code.Trim()).EnglishName })
                .ToList();
    }
}
