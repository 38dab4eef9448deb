/*
 * Creates, updates and reads EPiServer pages for the connector's Page data contract. It also adds
 * blocks to content areas and assigns categories. Callers identify pages by GUID, and the GUID is
 * turned into a numeric ID through the permanent-link lookup, which yields -1 for an unknown GUID.
 * Edits work on a writable clone and are saved with AccessLevel.NoAccess, mostly with the Publish
 * action. A process-wide MemoryCache entry keeps ContentArea objects by page GUID and area name,
 * so AddRenderingToPage can keep appending to the same area object across calls.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Security;
using EPiServerOMAConnector.Common.BusinessLogic;
using EPiServerOMAConnector.Common.DataContracts;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Caching;
using PageType = EPiServer.DataAbstraction.PageType;

namespace EPiServerOMAConnector9.BusinessLogic
{
    public class PageContentManager : BaseManager
    {
        /// <summary>
        /// The getter returns null until the entry has been set, or after MemoryCache evicts it.
        /// The setter uses Add, which does not replace an existing entry, and the empty policy
        /// gives no expiration. Each read returns the same dictionary instance, so changes made
        /// through the getter persist.
        /// </summary>
        private Dictionary<string, Dictionary<string, ContentArea>> ContentAreaCache
        {
            get
            {
                var cache = MemoryCache.Default;
                return cache["ContentAreaCache"] as Dictionary<string, Dictionary<string, ContentArea>>;
            }
            set
            {
                var cache = MemoryCache.Default;
                cache.Add("ContentAreaCache", value, new CacheItemPolicy { }, null);
            }
        }

        public PageContentManager(UserCredentials userCredentials) : base(userCredentials) { }

        /// <summary>
        /// Spaces are removed from the field name and the match ignores case, so a field "Main
        /// Body" sets a property named "MainBody". A field with no matching property is ignored.
        /// ElementType must be a numeric PagePropertyType, otherwise int.Parse throws and
        /// SetProperties logs the error and skips the field.
        /// </summary>
        protected void AddProperty(PageData page, PageField property, bool isNew, IContentRepository contentRepository)
        {
            string propertyName = property.Name.Replace(" ", "");
            PropertyData p = page.Property.FirstOrDefault(s => s.Name.ToLower() == propertyName.ToLower());
            if (p != null)
            {
                switch ((PagePropertyType)int.Parse(property.ElementType))
                {
                    case PagePropertyType.Date:
                        DateTime date;
                        // A date is assigned only if it parses, and it is assigned as the original
                        // string rather than the parsed DateTime.
                        if (DateTime.TryParse(property.Value, out date))
                            page.Property[propertyName].Value = property.Value;
                        break;
                    // Page-type fields are never written onto the page.
                    case PagePropertyType.PageType:
                        break;
                    default:
                        page.Property[propertyName].Value = property.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Create or update the page with pageItem
        /// </summary>
        /// <param name="pageItem">Page to create</param>
        /// <returns>Page with the ID and GUID set from the EPiServer Page.</returns>
        public Page CreatePage(Page pageItem)
        {
            try
            {
                PageData page;
                PageReference parent = new PageReference(GetPageIdByGuid(pageItem.ParentGuid));
                // A page is created when the GUID is empty, or when the GUID does not resolve:
                // existingId is -1, the blank Page it produces has an empty Guid, and creation
                // follows. Otherwise the existing page is edited in the requested language.
                if (pageItem.Guid == Guid.Empty)
                {
                    page = CreateEPiPage(parent, pageItem);
                }
                else
                {
                    int existingId = GetPageIdByGuid(pageItem.Guid);
                    // GetPageById may create and save a missing language branch before this edit
                    // proceeds.
                    Page existingPage = existingId == -1 ? new Page() : GetPageById(existingId, false, pageItem.LanguageCode);
                    if (existingPage.Guid == Guid.Empty)
                    {
                        page = CreateEPiPage(parent, pageItem);
                    }
                    else
                    {
                        PageReference pageRef = new PageReference(existingId);
                        page = ContentRepository.Get<PageData>(pageRef, new LanguageSelector(pageItem.LanguageCode)).CreateWritableClone() as PageData;
                        page.Name = pageItem.Name;
                        // The URL segment is cleared along with the rename.
                        page.URLSegment = String.Empty;
                    }

                }
                SetProperties(page, pageItem);
                // SetProperties must run before this save, because field values are only copied
                // onto the clone, not stored.
                ContentRepository.Save(page, EPiServer.DataAccess.SaveAction.Publish, AccessLevel.NoAccess);
                pageItem.Id = page.ContentLink.ID;
                // The GUID is read back by ID, so a newly created page returns the GUID that
                // EPiServer assigned to it.
                pageItem.Guid = GetPageGuidById(pageItem.Id);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                log.Error("Exception in creating pageItem:" + ex.Message);
                // The exception is rethrown after logging, so callers receive it rather than a
                // partially filled pageItem.
                throw;
            }

            return pageItem;
        }

        /// <summary>
        /// The page must already exist under pageItem.Guid. Unlike CreatePage, this saves without
        /// publishing.
        /// </summary>
        public void PopulatePageProperties(Page pageItem)
        {
            PageData page = ContentRepository.Get<PageData>(new PageReference(GetPageIdByGuid(pageItem.Guid)), new LanguageSelector(pageItem.LanguageCode)).CreateWritableClone() as PageData;
            SetProperties(page, pageItem);
            ContentRepository.Save(page, EPiServer.DataAccess.SaveAction.Save, AccessLevel.NoAccess);
        }

        private void SetProperties(PageData page, Page pageItem)
        {
            log.Debug("Before updating/creating the fields of page:" + page.Name);
            foreach (KeyValuePair<string, PageField> pageProperty in pageItem.Properties)
            {
                // Each field gets its own try block, so a failing field is logged and skipped
                // while the others are still applied.
                try
                {
                    log.Debug("Property:" + pageProperty.Key);
                    AddProperty(page, pageProperty.Value, true, ContentRepository);
                }
                catch (Exception e)
                {
                    log.Error("Error in property: " + pageProperty.Key + " ErrorMessage: " + e.Message);
                }
            }
            log.Debug("After updating/creating the fields of page:" + page.Name);
        }

        public void SaveAndPublish(Page page)
        {
            // Loads by numeric ID without a language selector and publishes the page as stored,
            // without applying any fields from the contract.
            PageData pageData = DataFactory.Instance.GetPage(new PageReference(page.Id));
            DataFactory.Instance.Save(pageData, EPiServer.DataAccess.SaveAction.Publish);
        }

        public Page GetPageSubTree(int pageId)
        {
            PageReference pageRef;
            // Zero or a negative ID selects the root page. The returned tree is one level deep,
            // and the children carry only Id, Guid and Name.
            if (pageId > 0)
            {
                pageRef = new PageReference(pageId);
            }
            else
            {
                pageRef = PageReference.RootPage;
            }
            PageData epiPage = DataFactory.Instance.GetPage(pageRef);
            Page serviced = new Page();
            serviced.Id = pageRef.ID;
            serviced.Guid = epiPage.PageGuid;
            serviced.Name = epiPage.PageName;
            PageDataCollection epiChildren = DataFactory.Instance.GetChildren(pageRef);
            foreach (var epiChild in epiChildren)
            {
                Page serviceChild = new Page();
                serviceChild.Id = epiChild.PageLink.ID;
                serviceChild.Guid = epiChild.PageGuid;
                serviceChild.Name = epiChild.PageName;
                serviced.Children.Add(serviceChild);
            }

            return serviced;
        }

        public List<Page> GetChildren(Guid pageGuid)
        {
            List<Page> children = new List<Page>();
            // A GUID that does not resolve gives -1, which falls back to the root page's children.
            int id = GetPageIdByGuid(pageGuid);
            PageReference pageRef;
            if (id > 0)
            {
                pageRef = new PageReference(id);
            }
            else
            {
                pageRef = PageReference.RootPage;
            }
            PageData epiPage = DataFactory.Instance.GetPage(pageRef);
            PageDataCollection epiChildren = DataFactory.Instance.GetChildren(pageRef);
            foreach (var epiChild in epiChildren)
            {
                // Each child is loaded in full through the "en" overload, which may create an
                // English language branch on a child that lacks one.
                Page page = GetPageById(epiChild.PageLink.ID, false);
                children.Add(page);
            }
            return children;
        }

        public Guid GetPageGuidById(int pageId)
        {
            PageReference pageReference = new PageReference(pageId);
            return EPiServer.Web.PermanentLinkUtility.FindGuid(pageReference);
        }

        public int GetPageIdByGuid(Guid pageGuid)
        {
            ContentReference permanentLink = EPiServer.Web.PermanentLinkUtility.FindContentReference(pageGuid);
            // An ID of 0 is reported as -1, the "not found" value that CreatePage tests for.
            if (permanentLink.ID == 0)
                return -1;
            else
                return permanentLink.ID;
        }

        public Page GetPageById(int pageId, bool loadChildren)
        {
            return GetPageById(pageId, loadChildren, "en");
        }

        /// <summary>
        /// Reading has a side effect: if the page has no branch in languageCode (compared ignoring
        /// case), one is created with the master name and saved unpublished. The page is then
        /// reloaded in that language. Only properties with IsPropertyData set are copied, with null
        /// values becoming empty strings. When loadChildren is true, the children come from
        /// GetPageSubTree and so have only Id, Guid and Name.
        /// </summary>
        public Page GetPageById(int pageId, bool loadChildren, string languageCode)
        {
            Page serviced = new Page();
            PageReference pageRef = new PageReference(pageId);
            var page = ContentRepository.Get<PageData>(pageRef);
            if (page != null)
            {
                var pageLanguages = page.PageLanguages.Select(x => x.ToLower()).AsEnumerable();
                if (!pageLanguages.Contains(languageCode.ToLower()))
                {
                    var newPageData = EPiServer.DataFactory.Instance.CreateLanguageBranch(page.PageLink, new LanguageSelector(languageCode));
                    newPageData.Name = page.Name;
                    EPiServer.DataFactory.Instance.Save(newPageData, EPiServer.DataAccess.SaveAction.Save, AccessLevel.NoAccess);
                }
                page = ContentRepository.Get<PageData>(pageRef, new LanguageSelector(languageCode));
                PageType pagetype = CurrentPageTypeRepository.Load(page.PageTypeID);
                serviced.Name = page.PageName;
                serviced.Id = page.PageLink.ID;
                serviced.Guid = page.PageGuid;
                serviced.PageTypeID = page.PageTypeID;
                serviced.PageTypeGuid = pagetype.GUID;
                serviced.PageTypeName = page.PageTypeName;
                serviced.ParentID = page.ParentLink.ID;
                serviced.IsFolder = page.PageTypeName == PageTypeManager.FOLDER_PAGETYPE_NAME;
                serviced.ContentPath = page.LinkURL;
                
                foreach (PropertyData epiProp in page.Property)
                { 
                    if (epiProp.IsPropertyData)
                    {
                        PropertyDefinition propertyDefinition = CurrentPropertyDefinitionRepository.Load(epiProp.PropertyDefinitionID);
                        PageField prop = new PageField();
                        prop.Name = epiProp.Name;
                        prop.Value = epiProp.Value == null ? String.Empty : epiProp.Value.ToString();
                        prop.ElementType = PropertyTypeTranslator.ToGeneric(propertyDefinition.Type.ID).ToString();
                        serviced.Properties.Add(epiProp.Name, prop);
                    }
                }
                if (loadChildren)
                    serviced.Children = GetPageSubTree(pageId).Children;
            }

            return serviced;
        }

        public bool AddRenderingToPage(Guid containerPageGuid, string contentAreaName, string blockGuid)
        {
            try
            {
                // The block GUID is resolved through the same permanent-link lookup used for
                // pages. A malformed blockGuid string makes the Guid constructor throw, and the
                // method then returns false.
                ContentReference containerPageReference = new ContentReference(GetPageIdByGuid(containerPageGuid));
                PageData page = ContentRepository.Get<PageData>(containerPageReference);
                PageData pageClone = page.CreateWritableClone() as PageData;
                Guid refBlockGuid = new Guid(blockGuid);
                foreach (PropertyData prop in pageClone.Property)
                {
                    // The area name must match exactly, including case. If no property matches,
                    // the page is still published and the method returns true.
                    if (prop.Name.Equals(contentAreaName))
                    {
                        // For an empty area, a new ContentArea is created holding the block and
                        // stored in the cache under page GUID and area name. A later call can then
                        // append to this same object even if it reloads the page.
                        if (prop.Value == null)
                        {
                            ContentArea contentArea = new ContentArea();
                            contentArea.Items.Add(new ContentAreaItem { ContentLink = new ContentReference(GetPageIdByGuid(refBlockGuid)) });
                            
                            prop.Value = contentArea;
                            if (ContentAreaCache == null)
                            {
                                ContentAreaCache = new Dictionary<string, Dictionary<string, ContentArea>>();
                            }
                            if (!ContentAreaCache.ContainsKey(containerPageGuid.ToString()))
                            {
                                ContentAreaCache.Add(containerPageGuid.ToString(), new Dictionary<string, ContentArea>());
                            }
                            if (!ContentAreaCache[containerPageGuid.ToString()].ContainsKey(contentAreaName))
                            {
                                ContentAreaCache[containerPageGuid.ToString()].Add(contentAreaName, contentArea);
                            }
                        }
                        else
                        {
                            ContentArea ca;
                            Dictionary<string, ContentArea> pageAreas;
                            // A cached area for this page and area name wins. Otherwise the area
                            // currently stored on the property is used. The || chain stops at the
                            // first failed check, so pageAreas is read only after it has been
                            // assigned.
                            if (ContentAreaCache == null || !ContentAreaCache.TryGetValue(containerPageGuid.ToString(), out pageAreas) || !pageAreas.TryGetValue(contentAreaName, out ca))
                                ca = prop.Value as ContentArea;
                            // If the property's value is not a ContentArea, ca is null here and
                            // the method ends up returning false.
                            ca.Items.Add(new ContentAreaItem { ContentLink = new ContentReference(GetPageIdByGuid(refBlockGuid)) });
                            prop.Value = ca;
                        }
                    }

                }
                ContentRepository.Save(pageClone, EPiServer.DataAccess.SaveAction.Publish, AccessLevel.NoAccess);
                return true;
            }
            catch (Exception ex)
            {
                log.Error(string.Format("EPiServerOMAService could not add rendering {0} to placeholder {1} in page {2}", blockGuid, contentAreaName, containerPageGuid), ex);
                return false;
            }
        }

        /// <summary>
        /// The page's existing categories are all replaced by the ones in the contract, and the
        /// page is published. Failures are thrown rather than reported as false.
        /// </summary>
        public bool AssignCategoriesToPage(Page page)
        {
            int thisPageId = GetPageIdByGuid(page.Guid);
            PageReference pageRef = new PageReference(thisPageId);
            PageData epiPageData = ContentRepository.Get<PageData>(pageRef, new LanguageSelector(page.LanguageCode)).CreateWritableClone() as PageData;
            epiPageData.Category.Clear();
            foreach (var cat in page.Categories)
            {
                epiPageData.Category.Add((int)cat.Id);
            }
            ContentRepository.Save(epiPageData, EPiServer.DataAccess.SaveAction.Publish, AccessLevel.NoAccess);
            return true;
        }

        /// <summary>
        /// The language defaults to "en" when none is given. Folders use the folder page type, and
        /// other pages use the type loaded by PageTypeGuid. GetDefault only builds an unsaved page
        /// under the parent, and CreatePage saves it.
        /// </summary>
        private PageData CreateEPiPage(PageReference parent, Page pageItem)
        {
            var languageCode = pageItem.LanguageCode ?? "en";
            var pageType = pageItem.IsFolder ? new PageTypeManager(User).GetFolderPageType().ID : CurrentPageTypeRepository.Load(pageItem.PageTypeGuid).ID;
            var page = ContentRepository.GetDefault<PageData>(parent, pageType, CultureInfo.GetCultureInfo(languageCode));
            page.Name = pageItem.Name;
            return page;
        }
    }
}
