/*
 * Converts EPiServer block content types into the connector's BlockType contracts, and creates and
 * publishes block instances from incoming Block data. Type reads are static and use repositories
 * resolved once for the whole type. CreateBlock runs on an instance in three steps: CreateEpiBlock
 * makes an unsaved default block of the requested type, AddProperty copies each incoming field
 * onto a matching property, and the block is then saved and published. The published content's
 * GUID is written back onto the incoming Block, which is returned.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Web;
using EPiServerOMAConnector.Common.BusinessLogic;
using EPiServerOMAConnector.Common.DataContracts;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BlockType = EPiServerOMAConnector.Common.DataContracts.BlockType;

namespace EPiServerOMAConnector9.BusinessLogic
{
    public class BlockContentManager : BaseManager
    {
        /// <summary>
        /// Static, so it is resolved once when the type is first used and shared by every caller.
        /// If the service locator is not ready then, the type initializer fails and later uses of
        /// the class throw.
        /// </summary>
        private static IContentTypeRepository _contentTypeRepository = EPiServer.ServiceLocation.ServiceLocator.Current.GetInstance<IContentTypeRepository>();
        /// <summary>
        /// Separate from the ContentRepository property inherited from BaseManager: CreateEpiBlock
        /// builds content with this static one, while CreateBlock saves and reloads through the
        /// inherited one.
        /// </summary>
        private static IContentRepository _contentRepository = EPiServer.ServiceLocation.ServiceLocator.Current.GetInstance<IContentRepository>();

        public BlockContentManager(UserCredentials userCredentials) : base(userCredentials)
        {
        }

        public static BlockType GetBlockType(Guid guid)
        {
            var blocktype = _contentTypeRepository.Load(guid);
            return ToGenericBlockType(blocktype);
        }

        /// <summary>
        /// to convert epi server blockType to OMA blockType.
        /// </summary>
        private static BlockType ToGenericBlockType(ContentType blockType)
        {
            BlockType genericBlockType = new BlockType();

            // A name such as "[Forms] Contact" becomes folder "Forms" and name "Contact"; a name
            // without both brackets keeps an empty folder.
            var nameParts = SplitName(blockType.Name);
            genericBlockType.FolderName = nameParts.Key;
            genericBlockType.Name = nameParts.Value;
            genericBlockType.Description = blockType.Description;
            genericBlockType.Guid = blockType.GUID;
            genericBlockType.Id = blockType.ID;
            // ToGenericPropertyBlocks yields null for dynamic or non-system properties, so the
            // list can hold null entries at those positions.
            genericBlockType.BlockDefinitions = blockType.PropertyDefinitions.Select(ToGenericPropertyBlocks).ToList();

            return genericBlockType;
        }

        private static BlockTypeDefinition ToGenericPropertyBlocks(PropertyDefinition definition)
        {
            if (definition.IsDynamicProperty || definition.Type.IsSystemType() == false)
            {
                return null;
            }
            BlockTypeDefinition genericBlockProperty = new BlockTypeDefinition();
            // Name and Caption both take the edit caption, so the definition's own property name
            // is not carried over.
            genericBlockProperty.Name = definition.EditCaption;
            genericBlockProperty.HelpText = definition.HelpText;
            genericBlockProperty.Caption = definition.EditCaption;
            genericBlockProperty.DefaultValue = definition.DefaultValue;
            genericBlockProperty.Guid = PropertyTypeTranslator.ToGuid(definition.ID);
            genericBlockProperty.ElementType = PropertyTypeTranslator.ToGeneric(definition.Type.ID);

            return genericBlockProperty;
        }

        /// <summary>
        /// Retrieves a full list of blocks defined in Episerver.
        /// </summary>
        /// <returns>a full list of blocks</returns>
        internal static IList<BlockType> GetBlockTypeList()
        {
            // OfType keeps only block types from the full content type list, leaving out page and
            // other content types.
            var allBlockTypes = _contentTypeRepository.List().OfType<EPiServer.DataAbstraction.BlockType>();

            return allBlockTypes.Select(ToGenericBlockType).ToList();
        }

        /// <summary>
        /// Splits a name of the form "[folder] name" into its folder and name
        /// </summary>
        private static KeyValuePair<String, String> SplitName(string name)
        {
            if (name.Contains("]") && name.Contains("["))
            {
                // For "[Forms] Contact", IndexOf(']') is 6. Remove(6) leaves "[Forms" and the trim
                // gives "Forms", while Remove(0, 7) leaves " Contact", trimmed to "Contact". Only
                // the first ']' is used.
                string folder = name.Remove(name.IndexOf(']')).Trim('[', ']');
                string pageTypeName = name.Remove(0, name.IndexOf(']') + 1).Trim();

                return new KeyValuePair<String, String>(folder, pageTypeName);
            }

            return new KeyValuePair<String, String>("", name);
        }

        public Block CreateBlock(Block blockItem)
        {
            try {
                var content = CreateEpiBlock(blockItem);
                log.Debug("Before creating the fields of block");
                 
                // Each field has its own try block, so a failing field is logged and skipped
                // rather than aborting the whole block.
                foreach (var property in blockItem.Properties)
                {
                    try
                    {
                        log.Debug("Property: " + property.Key);
                        AddProperty((BlockData)content, property.Value, ContentRepository);
                    }
                    catch (Exception ex)
                    {
                        log.Error("Error in Property: " + property.Key + " ErrorMessage " + ex.Message);
                    }
                }
                log.Debug("After creating the fields of block");
                // SaveAction.Publish stores and publishes in one step, with AccessLevel.NoAccess
                // given as the required access level.
                var saveResult = ContentRepository.Save(content, EPiServer.DataAccess.SaveAction.Publish, EPiServer.Security.AccessLevel.NoAccess);
                // Reloads through the returned reference to read the ContentGuid assigned on save.
                var block = ContentRepository.Get<IContent>(saveResult);
                blockItem.Guid = block.ContentGuid;

            }
            catch (Exception e1) {
                Console.WriteLine(e1.Message);
                log.Error("Exception in creating blockItem:" + e1.Message);
                // A bare throw rethrows with the original stack trace after logging, so the
                // service caller still sees the failure.
                throw;
            }


            
            return blockItem;
        }

        public int GetBlockIdByGuid(Guid blockGuid)
        {
            var block = PermanentLinkUtility.FindContentReference(blockGuid);

            // A reference with ID 0 maps to -1, giving callers a negative value instead of zero.
            if (block.ID == 0)
            {
                return -1;
            }
            return block.ID;
            
        }

        public IContent CreateEpiBlock(Block blockItem)
        {

            
            // A missing language code falls back to "en". An unknown code makes the CultureInfo
            // constructor throw, which CreateBlock logs and rethrows.
            var languageCode = blockItem.LanguageCode ?? "en";
            
            

            var blockType = _contentTypeRepository.Load(blockItem.BlockTypeGuid);

            var blockTypeId = blockType.ID;

            // GetDefault only builds an unsaved instance of the type under the global block
            // folder; nothing is stored until CreateBlock saves it.
            var content = _contentRepository.GetDefault<IContent>(ContentReference.GlobalBlockFolder, blockTypeId, new CultureInfo(languageCode));
            content.Name = blockItem.Name;

            return content;
        }

        /// <summary>
        /// Spaces are stripped from the incoming name, which is then matched case-insensitively
        /// against the block's properties; a field with no match is ignored. The value is written
        /// through the indexer using the stripped name.
        /// </summary>
        protected void AddProperty(BlockData block, EPiServerOMAConnector.Common.DataContracts.BlockField property, IContentRepository contentRepository)
        {
            //Episerver doesn't allow white space in the property

            
            var propertyName = property.Name.Replace(" ", "");
			//get only the properties that we need to update
			var existingProperty = block.Property.FirstOrDefault(s => s.Name.ToLower() == propertyName.ToLower());

			if (existingProperty != null)
			{
				//set the values
				var propertyType = (BlockPropertyType)int.Parse(property.ElementType);

				// ElementType must be a numeric string; otherwise int.Parse throws and the
				// caller's per-field catch logs it. Every case except Date assigns the raw string
				// value.
				switch (propertyType)
				{
					case BlockPropertyType.LongString:
						block.Property[propertyName].Value = property.Value;
						break;
					case BlockPropertyType.Image:
						block.Property[propertyName].Value = property.Value;
						break;
					case BlockPropertyType.Date:
                        DateTime dt;
                        // A date is assigned only if DateTime.TryParse accepts it; otherwise the
                        // property keeps its default from GetDefault. The string itself is stored,
                        // not the parsed DateTime.
                        if (DateTime.TryParse(property.Value, out dt))
                            block.Property[propertyName].Value = property.Value;
                        break;
					case BlockPropertyType.XhtmlString:
						block.Property[propertyName].Value = property.Value;
						break;
					default:
						block.Property[propertyName].Value = property.Value;
						break;

				}
			}
		}
      

         
    }
}
