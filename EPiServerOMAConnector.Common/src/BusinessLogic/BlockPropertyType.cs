/*
 * Block property kinds with fixed, non-sequential numeric codes; Text, Image and Date use the same
 * numbers as in PagePropertyType.
 */
namespace EPiServerOMAConnector.Common.BusinessLogic
{
    public enum BlockPropertyType
    {
        Unknown = 0,
        Text = 2,
        Image = 3,
        Date = 8,
        LongString = 28,
        XhtmlString = 29
    }
}
