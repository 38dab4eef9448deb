/*
 * Declares the WCF contract that a migration client calls to push data into the CMS and read it
 * back: page types, users and roles, categories, workflows and pages. Every operation takes
 * UserCredentials as its first argument, so each call carries its own credentials alongside the
 * data it migrates or queries. Page operations identify pages either by integer id or by Guid, and
 * GetPageGuidById and GetPageIdByGuid translate between the two forms.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using EPiServerOMAConnector.Common.DataContracts;

namespace EPiServerOMAConnector8
{

  [ServiceContract]
  public interface IEPiServerOMAService
  {
    [OperationContract]
    PageType MigratePageType(UserCredentials userCredentials, PageType pageType);
    [OperationContract]
    PageType GetPageType(UserCredentials userCredentials, Guid pageTypeGuid);
    [OperationContract]
    IList<PageType> GetPageTypeList(UserCredentials userCredentials);

    [OperationContract]
    bool MigrateUser(UserCredentials userCredentials, UserData user);
    [OperationContract]
    IList<UserData> GetUserList(UserCredentials userCredentials);
    [OperationContract]
    IList<UserRole> GetRoleList(UserCredentials userCredentials);

    [OperationContract]
    bool ValidateUser(UserCredentials userCredentials);
    
    // ########## Category ############

    [OperationContract]
    void MigrateCategory(UserCredentials userCredentials, Category category);
    [OperationContract]
    IList<Category> GetCategoryList(UserCredentials userCredentials);

    // ########## Workflow ############

    [OperationContract]
    IList<Workflow> GetWorkflowList(UserCredentials userCredentials);

    // ########## Page ############

    [OperationContract]
    Page CreatePage(UserCredentials userCredentials, Page pageItem);

    [OperationContract]
    void PopulatePageProperties(UserCredentials userCredentials, Page pageItem);

    [OperationContract]
    void SaveAndPublish(UserCredentials userCredentials, Page page);


    [OperationContract]
    Page GetPageSubTree(UserCredentials userCredentials, int pageId);

    [OperationContract]
    Guid GetPageGuidById(UserCredentials userCredentials, int pageId);

    [OperationContract]
    int GetPageIdByGuid(UserCredentials userCredentials, Guid pageGuid);

    [OperationContract]
    Page GetPageById(UserCredentials userCredentials, int pageId, bool loadChildren);
      /// <summary>
      /// The current page is identified by a Guid but the reference page by a string, so callers
      /// must format the reference Guid themselves before sending it.
      /// </summary>
      [OperationContract]
      bool AddRenderingToPage(UserCredentials userCredentials, Guid currentPageGuid, string placeholderName, string referencePageGuid);

  }
}
