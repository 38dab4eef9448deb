/*
 * WCF service contract for reading and writing page types, block types, users, roles, categories,
 * workflows, languages, pages and blocks. Except for GetGlobalAssetsFolder, every operation takes
 * UserCredentials first, so each call carries a username and password. The Migrate operations
 * receive an item and return one of the same type. Pages are addressed either by int id or by
 * Guid, and GetPageGuidById and GetPageIdByGuid convert between the two.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using EPiServerOMAConnector.Common.DataContracts;

namespace EPiServerOMAConnector.Common
{
    [ServiceContract]    
    public interface IEPiServerOMAService
    {
        [OperationContract]
        PageType MigratePageType(UserCredentials userCredentials, PageType pageType);

        [OperationContract]
        BlockType MigrateBlockType(UserCredentials userCredentials, BlockType blockType);

        [OperationContract]
        PageType GetPageType(UserCredentials userCredentials, Guid pageTypeGuid);

        [OperationContract]
        BlockType GetBlockType(UserCredentials userCredentials, Guid blockTypeGuid);

        [OperationContract]
        IList<PageType> GetPageTypeList(UserCredentials userCredentials);

        [OperationContract]
        IList<BlockType> GetBlockTypeList(UserCredentials userCredentials);

        [OperationContract]
        bool MigrateUser(UserCredentials userCredentials, UserData user);

        [OperationContract]
        IList<UserData> GetUserList(UserCredentials userCredentials);

        [OperationContract]
        IList<UserRole> GetRoleList(UserCredentials userCredentials);

        /// <summary>
        /// Checks the same credentials that every other operation receives, so a client can test a
        /// login before making other calls.
        /// </summary>
        [OperationContract]
        bool ValidateUser(UserCredentials userCredentials);

        [OperationContract]
        Category GetCategory(UserCredentials userCredentials, Guid categoryGuid);

        /// <summary>
        /// GetCategoryList and GetCategoryFlatList both return lists of the nestable Category type.
        /// </summary>
        [OperationContract]
        IList<Category> GetCategoryList(UserCredentials userCredentials);

        [OperationContract]
        IList<Category> GetCategoryFlatList(UserCredentials userCredentials);

        [OperationContract]
        Category MigrateCategory(UserCredentials userCredentials, Category category);

        [OperationContract]
        void DeleteCategory(UserCredentials userCredentials, Category category);

        [OperationContract]
        IList<Workflow> GetWorkflowList(UserCredentials userCredentials);   
     
        [OperationContract]
        Page CreatePage(UserCredentials userCredentials, Page pageItem);

        [OperationContract]
        Block CreateBlock(UserCredentials userCredentials, Block blockItem);

        [OperationContract]
        void PopulatePageProperties(UserCredentials userCredentials, Page pageItem);

        [OperationContract]
        void SaveAndPublish(UserCredentials userCredentials, Page page);
       
        /// <summary>
        /// GetPageSubTree takes an int id, while GetChildren takes a Guid.
        /// </summary>
        [OperationContract]
        Page GetPageSubTree(UserCredentials userCredentials, int pageId);

        [OperationContract]
        List<Page> GetChildren(UserCredentials userCredentials, Guid pageId);

        [OperationContract]
        Guid GetPageGuidById(UserCredentials userCredentials, int pageId);

        [OperationContract]
        int GetPageIdByGuid(UserCredentials userCredentials, Guid pageGuid);

        [OperationContract]
        Page GetPageById(UserCredentials userCredentials, int pageId, bool loadChildren);

        [OperationContract]
        Page GetPageByIdAndLanguage(UserCredentials userCredentials, int pageId, bool loadChildren, string languageCode);

        /// <summary>
        /// The current page is given as a Guid, but the reference page is given as a string.
        /// </summary>
        [OperationContract]
        bool AddRenderingToPage(UserCredentials userCredentials, Guid currentPageGuid, string placeholderName, string referencePageGuid);

        /// <summary>
        /// The only operation that takes no UserCredentials, and the only one that returns a
        /// dictionary.
        /// </summary>
        [OperationContract]
        Dictionary<string ,string>  GetGlobalAssetsFolder();

        [OperationContract]
        bool AssignCategoriesToPage(UserCredentials userCredentials, Page pageItem);

        [OperationContract]
        List<Language> GetAllLanguages(UserCredentials userCredentials);
    }
}
