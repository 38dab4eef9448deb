/*
 * Exposes the connector's WCF operations for reading and migrating page types, block types, users,
 * roles, categories, pages, blocks and languages. Most operations build a new manager from the
 * caller's credentials and pass their arguments straight through to it. As a result, no state is
 * kept between calls, and whatever is done with the credentials happens inside the managers. Block
 * type reads, the global assets folder and user validation go through static members or a manager
 * built without credentials.
 */
using EPiServerOMAConnector.Common;
using EPiServerOMAConnector.Common.BusinessLogic;
using EPiServerOMAConnector.Common.DataContracts;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using EPiServerOMAConnector9.BusinessLogic;

namespace EPiServerOMAConnector
{
    /// <summary>
    /// Allowed lets the service run whether or not the host turns on ASP.NET compatibility mode.
    /// With it on, calls run inside the ASP.NET pipeline and can see HttpContext.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class EPiServerOMAService : IEPiServerOMAService
    {
        #region Page Type
        public PageType MigratePageType(UserCredentials userCredentials, PageType pageType)
        {
            // PageTypeManager handles both page and block type migration, and its result is
            // returned to the caller as is.
            return new PageTypeManager(userCredentials).MigratePageType(pageType); 
        }

        public BlockType MigrateBlockType(UserCredentials userCredentials, BlockType blockType)
        {
            return new PageTypeManager(userCredentials).MigrateBlockType(blockType);
        }

        public PageType GetPageType(UserCredentials userCredentials, Guid pageTypeGuid)
        {
            return new PageTypeManager(userCredentials).GetPageType(pageTypeGuid);
        }

        public BlockType GetBlockType(UserCredentials userCredentials, Guid blockTypeGuid)
        {
            // Goes through a static member of BlockContentManager, so userCredentials is not
            // passed on here.
            return BlockContentManager.GetBlockType(blockTypeGuid);
        }

        public IList<PageType> GetPageTypeList(UserCredentials userCredentials)
        {
            return new PageTypeManager(userCredentials).GetPageTypeList();
        }
        public IList<BlockType> GetBlockTypeList(UserCredentials userCredentials)
        {
            // Same static path as GetBlockType: the list comes straight from the content type
            // repository with no manager instance.
            return BlockContentManager.GetBlockTypeList();
        }
        #endregion

        #region User/Usergroup

        public bool MigrateUser(UserCredentials userCredentials, UserData user)
        {
            // A fresh manager per call ties the credentials to this one request.
            UserManager userManager = new UserManager(userCredentials);
            return userManager.MigrateUser(user);

        }

        public IList<UserData> GetUserList(UserCredentials userCredentials)
        {
            UserManager userManager = new UserManager(userCredentials);
            return userManager.GetUserList();
        }
        public IList<UserRole> GetRoleList(UserCredentials userCredentials) {
            UserManager userManager = new UserManager(userCredentials);
            return userManager.GetRoleList();
        }
        #endregion

        #region Service Generic Methods

        public bool ValidateUser(UserCredentials userCredentials)
        {
            // Fully qualified because both the Common and the EPiServerOMAConnector9
            // business-logic namespaces are imported and each declares a BaseManager, so the bare
            // name would be ambiguous and would not compile.
            return EPiServerOMAConnector.Common.BusinessLogic.BaseManager.ValidateUser(userCredentials);
        }

        #endregion

        #region Category

        public Category GetCategory(UserCredentials userCredentials, Guid categoryGuid)
        {
            CategoryManager categoryManager = new CategoryManager(userCredentials);
            return categoryManager.GetCategory(categoryGuid);
        }

        public IList<Category> GetCategoryList(UserCredentials userCredentials)
        {
            CategoryManager categoryManager = new CategoryManager(userCredentials);
            return categoryManager.GetCategoryList();
        }

        public IList<Category> GetCategoryFlatList(UserCredentials userCredentials)
        {
            CategoryManager categoryManager = new CategoryManager(userCredentials);
            return categoryManager.GetCategoryFlatList();
        }

        public Category MigrateCategory(UserCredentials userCredentials, Category category)
        {
            CategoryManager categoryManager = new CategoryManager(userCredentials);
            return categoryManager.MigrateCategory(category);
        }

        /// <summary>
        /// Nothing is returned, so the caller learns of a failed delete only through an exception
        /// thrown by the manager.
        /// </summary>
        public void DeleteCategory(UserCredentials userCredentials, Category category)
        {
            CategoryManager categoryManager = new CategoryManager(userCredentials);
            categoryManager.DeleteCategory(category);
        }
        #endregion

        public IList<Workflow> GetWorkflowList(UserCredentials userCredentials)
        {
            return null;
        }

        #region Content
 
        public Page CreatePage(UserCredentials userCredentials, Page pageItem)
        {
            PageContentManager pageManager = new PageContentManager(userCredentials);
            return pageManager.CreatePage(pageItem);
        }

        public Block CreateBlock(UserCredentials userCredentials, Block blockItem) {
            BlockContentManager blockManager = new BlockContentManager(userCredentials);
            return blockManager.CreateBlock(blockItem);
        }
        public void PopulatePageProperties(UserCredentials userCredentials, Page pageItem)
        {
            PageContentManager pageManager = new PageContentManager(userCredentials);
            pageManager.PopulatePageProperties(pageItem);
        }

        /// <summary>
        /// Hands the page to the manager to store and publish. Since nothing comes back, success
        /// shows only as the absence of a fault.
        /// </summary>
        public void SaveAndPublish(UserCredentials userCredentials, Page page)
        {
            PageContentManager pageManager = new PageContentManager(userCredentials);
            pageManager.SaveAndPublish(page);
        }

        public Page GetPageSubTree(UserCredentials userCredentials, int pageId)
        {
            PageContentManager pageManager = new PageContentManager(userCredentials);
            return pageManager.GetPageSubTree(pageId);
        }

        public List<Page> GetChildren(UserCredentials userCredentials, Guid pageGuid) {
            PageContentManager pageManager = new PageContentManager(userCredentials);
            return pageManager.GetChildren(pageGuid);

        }

        /// <summary>
        /// This and GetPageIdByGuid convert between numeric page ids and permanent GUIDs; the
        /// lookup itself is done by the manager.
        /// </summary>
        public Guid GetPageGuidById(UserCredentials userCredentials, int pageId)
        {
            PageContentManager pageManager = new PageContentManager(userCredentials);
            return pageManager.GetPageGuidById(pageId);
        }
         
        public int GetPageIdByGuid(UserCredentials userCredentials, Guid pageGuid)
        {
            PageContentManager pageManager = new PageContentManager(userCredentials);
            return pageManager.GetPageIdByGuid(pageGuid);
        }

        public Page GetPageById(UserCredentials userCredentials, int pageId, bool loadChildren)
        {
            PageContentManager pageManager = new PageContentManager(userCredentials);
            return pageManager.GetPageById(pageId, loadChildren);
        }

        /// <summary>
        /// Uses the GetPageById overload that also takes a language code, so the same page id can
        /// be read in a chosen language.
        /// </summary>
        public Page GetPageByIdAndLanguage(UserCredentials userCredentials, int pageId, bool loadChildren, string languageCode)
        {
            PageContentManager pageManager = new PageContentManager(userCredentials);
            return pageManager.GetPageById(pageId, loadChildren, languageCode);
        }

        /// <summary>
        /// referencePageGuid arrives as a string, unlike currentPageGuid, and is passed on without
        /// being parsed here.
        /// </summary>
        public bool AddRenderingToPage(UserCredentials userCredentials, Guid currentPageGuid, string placeholderName, string referencePageGuid)
        {
            PageContentManager pageManager = new PageContentManager(userCredentials);
            return pageManager.AddRenderingToPage(currentPageGuid, placeholderName, referencePageGuid);
        }

        public Dictionary<string, string> GetGlobalAssetsFolder()
        {
            // MediaManager is built without credentials, matching this operation's signature,
            // which takes none.
            MediaManager mediaManager = new MediaManager();
            return mediaManager.GetGlobalAssetsFolder();
        }
        #endregion

        #region Internationalization language 
        public bool AssignCategoriesToPage(UserCredentials userCredentials, Page pageItem)
        {
            PageContentManager pageManager = new PageContentManager(userCredentials);
            return pageManager.AssignCategoriesToPage(pageItem);
        }

        public List<Language> GetAllLanguages(UserCredentials userCredentials)
        {
            // GetAll returns the languages through a LanguageManager built from the caller's
            // credentials.
            LanguageManager languageManager = new LanguageManager(userCredentials);
            return languageManager.GetAll();

        }

        #endregion

    }
}
