/*
 * Builds a flat map of every media item under the site's global assets root. Each key is a
 * slash-separated folder path plus the file name, and each value packs the item's GUID, content
 * link, name and resolved URL, separated by pipes. GetGlobalAssetsFolder first adds the media
 * sitting directly under the root, using bare names. It then has BuildFolderPath walk the
 * ContentFolder tree recursively and in parallel, calling AddDictionaryFiles for each folder. Both
 * dictionaries are shared by all parallel branches and are guarded by locking on the dictionary
 * itself.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.ServiceLocation;
using EPiServerOMAConnector.Common.BusinessLogic;
using EPiServerOMAConnector.Common.DataContracts;
using EPiServer.Web;
using EPiServer.Web.Routing;
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Security;
using System.Threading.Tasks;

namespace EPiServerOMAConnector9.BusinessLogic
{
    public class MediaManager
    {
        private readonly IContentRepository _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

        private void BuildFolderPath(ContentReference contentReference, Dictionary<string, string> mediaAssetsFolder, Dictionary<int, string> mediaAssetsReferences)
        {
            var contentFolders = _contentRepository.GetChildren<ContentFolder>(contentReference);
            // Every recursion level starts its own parallel loop. Parallel.ForEach returns only
            // after all iterations finish, so when the top-level call returns the whole subtree
            // has been collected.
            Parallel.ForEach(contentFolders, itemFolder =>
            {
                string parentPath = "";
                string parentPathFolder = "";
                string existedValue = "";
                lock (mediaAssetsReferences)
                {
                    // The map from folder ID to path is how a folder inherits its parent's path. A
                    // folder directly under the root finds no entry, and TryGetValue leaves
                    // parentPath null, so the folder takes the else branch.
                    mediaAssetsReferences.TryGetValue(itemFolder.ParentLink.ID, out parentPath);
                }
                if (!String.IsNullOrEmpty(parentPath))
                {
                    parentPathFolder = string.Format("{0}/{1}", parentPath, itemFolder.Name);
                }
                else
                {
                    // Example: folder "Images" under the root becomes "/Images". Its child folder
                    // "Logos" then becomes "/Images/Logos", and a file "a.png" inside it gets the
                    // key "/Images/Logos/a.png".
                    parentPathFolder = string.Format("/{0}", itemFolder.Name);
                }
                lock (mediaAssetsReferences)
                {
                    // If a folder ID is already present, the first path stored is kept.
                    if (!mediaAssetsReferences.TryGetValue(itemFolder.ContentLink.ID, out existedValue))
                    {
                        mediaAssetsReferences.Add(itemFolder.ContentLink.ID, parentPathFolder);
                    }
                }
                AddDictionaryFiles(itemFolder.ContentLink, mediaAssetsFolder, parentPathFolder);
                // The recursive call comes after this folder's path is stored, so its subfolders
                // can find it at the parent lookup.
                BuildFolderPath(itemFolder.ContentLink, mediaAssetsFolder, mediaAssetsReferences);
            });
        }

        private void AddDictionaryFiles(ContentReference contentReference, Dictionary<string, string> mediaAssetsFolder, string parentPathFolder)
        {
            List<MediaData> childrenItems = _contentRepository.GetChildren<MediaData>(contentReference).ToList();
            string existedValue = "";
            foreach (var media in childrenItems)
            {
                // Root-level media get no leading slash ("a.png"), unlike files inside folders
                // ("/Images/a.png").
                var currentPath = string.IsNullOrEmpty(parentPathFolder) ? media.Name : string.Format("{0}/{1}", parentPathFolder, media.Name);
                lock (mediaAssetsFolder)
                {
                    // When two media items produce the same path, only the first one processed is
                    // kept. With parallel traversal, which one comes first is not fixed.
                    if (!mediaAssetsFolder.TryGetValue(currentPath, out existedValue))
                    {
                        mediaAssetsFolder.Add(currentPath, string.Format("{0}|{1}|{2}|{3}", media.ContentGuid, media.ContentLink, media.Name, UrlResolver.Current.GetUrl(media.ContentLink)));
                    }
                }
            }
        }

        public Dictionary<string, string> GetGlobalAssetsFolder()
        {
            Dictionary<string, string> mediaFolders = new Dictionary<string, string>();           
            Dictionary<int, string> mediaAssetsReferences = new Dictionary<int, string>();
            AddDictionaryFiles(SiteDefinition.Current.GlobalAssetsRoot, mediaFolders, string.Empty);
            BuildFolderPath(SiteDefinition.Current.GlobalAssetsRoot, mediaFolders, mediaAssetsReferences);
            return mediaFolders;
        }

    }
}
