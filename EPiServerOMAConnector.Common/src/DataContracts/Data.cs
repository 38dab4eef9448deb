/*
 * WCF data contracts exchanged through the connector's service: pages and blocks with their
 * string-valued fields, their types, property definitions and templates, media folders,
 * categories, languages, users, roles, workflows and caller credentials. Page, MediaFolder and
 * Category form trees through their Children, Folders and Categories lists. Only members marked
 * DataMember are serialized, so an unmarked member stays on the side that set it. The Properties
 * and Children getters create their collections on first read. This also covers instances built by
 * DataContractSerializer, which runs no constructors or field initializers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Principal;

namespace EPiServerOMAConnector.Common.DataContracts
{
    /// <summary>
    /// A content page that can carry its own subtree in Children and points to its parent by both
    /// ParentID and ParentGuid.
    /// </summary>
    [DataContract]
    public class Page
    {
        /// <summary>
        /// These stay null until first read; the getters below fill them on demand.
        /// </summary>
        private Dictionary<string, PageField> _properties;
        private List<Page> _children;

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public Guid Guid { get; set; }

        /// <summary>
        /// Never returns null: the first read creates an empty dictionary, and after a set to null
        /// the next read creates a new empty one.
        /// </summary>
        [DataMember]
        public Dictionary<string, PageField> Properties
        {
            get { return _properties ?? (_properties = new Dictionary<string, PageField>()); }
            set { _properties = value; }
        }

        [DataMember]
        public int PageTypeID { get; set; }

        [DataMember]
        public Guid PageTypeGuid { get; set; }

        [DataMember]
        public string PageTypeName { get; set; }

        [DataMember]
        public int ParentID { get; set; }

        [DataMember]
        public Guid ParentGuid { get; set; }

        /// <summary>
        /// Same on-demand rule as Properties, so a page with no children is serialized with an
        /// empty list rather than null.
        /// </summary>
        [DataMember]
        public List<Page> Children
        {
            get { return _children ?? (_children = new List<Page>()); }
            set { _children = value; }
        }

        /// <summary>
        /// Unlike Properties and Children, this list is not created on demand and stays null unless
        /// it is set.
        /// </summary>
        [DataMember]
        public List<DataContracts.Category> Categories { get; set; }

        [DataMember]
        public bool IsFolder { get; set; }

        [DataMember]
        public string ContentPath { get; set; }

        [DataMember]
        public string LanguageCode { get; set; }
    }

    /// <summary>
    /// One property value, with Value and ElementType both held as text; compare
    /// PageTypeDefinition, where ElementType is an int.
    /// </summary>
    [DataContract]
    public class PageField
    {
        [DataMember]
        public string Guid { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string ElementType { get; set; }
    }

    /// <summary>
    /// A page type with its property definitions and an optional template; SortIndex is nullable,
    /// so an unset order is distinct from 0.
    /// </summary>
    [DataContract]
    public class PageType
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Guid Guid { get; set; }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Filename { get; set; }

        [DataMember]
        public string FolderName { get; set; }

        [DataMember]
        public int? SortIndex { get; set; }

        [DataMember]
        public List<PageTypeDefinition> PageDefinitions { get; set; }

        [DataMember]
        public PageTypeTemplate Template { get; set; }
    }

    /// <summary>
    /// Template carried by name, folder and full text content.
    /// </summary>
    [DataContract]
    public class PageTypeTemplate
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Folder { get; set; }

        [DataMember]
        public string Content { get; set; }
    }  
    
    /// <summary>
    /// One property definition of a page type; ElementType is numeric here, unlike the string in
    /// PageField.
    /// </summary>
    [DataContract]
    public class PageTypeDefinition
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Caption { get; set; }

        [DataMember]
        public string DefaultValue { get; set; }

        [DataMember]
        public int ElementType { get; set; }

        [DataMember]
        public string HelpText { get; set; }

        [DataMember]
        public Guid Guid { get; set; }

        [DataMember]
        public string TypeName { get; set; }
    }

    /// <summary>
    /// The block counterpart of Page, with the same on-demand Properties dictionary but no
    /// children, categories or numeric parent id, only ParentGuid.
    /// </summary>
    [DataContract]
    public class Block
    {
        private Dictionary<string, BlockField> _properties;

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public Guid Guid { get; set; }

        [DataMember]
        public Dictionary<string, BlockField> Properties
        {
            get { return _properties ?? (_properties = new Dictionary<string, BlockField>()); }
            set { _properties = value; }
        }

        [DataMember]
        public int BlockTypeID { get; set; }

        [DataMember]
        public Guid BlockTypeGuid { get; set; }

        [DataMember]
        public string BlockTypeName { get; set; }

        [DataMember]
        public string LanguageCode { get; set; }

        [DataMember]
        public Guid ParentGuid { get; set; }
    }

    /// <summary>
    /// Same shape as PageField.
    /// </summary>
    [DataContract]
    public class BlockField
    {
        [DataMember]
        public string Guid { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string ElementType { get; set; }
    }

    /// <summary>
    /// Mirrors PageType, with BlockDefinitions in place of PageDefinitions.
    /// </summary>
    [DataContract]
    public class BlockType
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Guid Guid { get; set; }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Filename { get; set; }

        [DataMember]
        public string FolderName { get; set; }

        [DataMember]
        public int? SortIndex { get; set; }

        [DataMember]
        public List<BlockTypeDefinition> BlockDefinitions { get; set; }

        [DataMember]
        public BlockTypeTemplate Template { get; set; }
    }

    /// <summary>
    /// Same shape as PageTypeTemplate.
    /// </summary>
    [DataContract]
    public class BlockTypeTemplate
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Folder { get; set; }

        [DataMember]
        public string Content { get; set; }
    }

    /// <summary>
    /// Same shape as PageTypeDefinition, including the int ElementType.
    /// </summary>
    [DataContract]
    public class BlockTypeDefinition
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Caption { get; set; }

        [DataMember]
        public string DefaultValue { get; set; }

        [DataMember]
        public int ElementType { get; set; }

        [DataMember]
        public string HelpText { get; set; }

        [DataMember]
        public Guid Guid { get; set; }

        [DataMember]
        public string TypeName { get; set; }
    }

    /// <summary>
    /// Folder tree: Folders holds subfolders and Assets holds files, and both lists stay null
    /// unless they are set.
    /// </summary>
    [DataContract]
    public class MediaFolder
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public Guid Guid { get; set; }

        [DataMember]
        public List<MediaFolder> Folders { get; set; }

        [DataMember]
        public List<MediaAsset> Assets { get; set; }
    }

    /// <summary>
    /// A single file in a media folder, located by Path.
    /// </summary>
    [DataContract]
    public class MediaAsset
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public Guid Guid { get; set; }

        [DataMember]
        public string Path { get; set; }
    }

    /// <summary>
    /// Category tree node whose Id is a long, unlike the int ids elsewhere; that is the type the
    /// ToGuid and ToLong extensions convert.
    /// </summary>
    [DataContract]
    public class Category
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public Guid Guid { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string LanguageCode { get; set; }

        [DataMember]
        public IList<Category> Categories { get; set; }
    }

    [DataContract]
    public class Language
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Name { get; set; }
    }
       
    /// <summary>
    /// User account data; Password is a DataMember like the other fields, so it is serialized with
    /// them.
    /// </summary>
    [DataContract]
    public class UserData
    {
        [DataMember]
        public Guid Guid { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string Comment { get; set; }

        [DataMember]
        public bool Active { get; set; }
    }

    /// <summary>
    /// A role name paired with the name of the provider that holds it.
    /// </summary>
    [DataContract]
    public class UserRole
    {
        [DataMember]
        public string RoleName { get; set; }

        [DataMember]
        public string ProviderName { get; set; }
    }

    /// <summary>
    /// Workflow identified by Guid and name.
    /// </summary>
    [DataContract]
    public class Workflow
    {
        [DataMember]
        public Guid Guid { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    /// <summary>
    /// Caller identity passed with the service operations.
    /// </summary>
    [DataContract]
    public class UserCredentials
    {
        /// <summary>
        /// Domain and FullUsername have no DataMember attribute, so a value set on one side arrives
        /// as null on the other.
        /// </summary>
        public string Domain { get; set; }

        public string FullUsername { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }
    }
}
