using System;
using EPiServerOMAConnector.Common.Util;

namespace EPiServerOMAConnector9.BusinessLogic
{
    public static class PropertyTypeTranslator
    {
        /// <summary>
        /// Maps a host property type id to its PagePropertyType number. MigratePageType and
        /// MigrateBlockType store the migrated element type as the definition type's id, so a
        /// property reads back with the number it was migrated with.
        /// </summary>
        public static int ToGeneric(int propertyTypeId)
        {
            return propertyTypeId;
        }

        /// <summary>
        /// Turns a property definition id into a Guid
        /// </summary>
        public static Guid ToGuid(int propertyDefinitionId)
        {
            return ((long)propertyDefinitionId).ToGuid(false);
        }
    }
}
