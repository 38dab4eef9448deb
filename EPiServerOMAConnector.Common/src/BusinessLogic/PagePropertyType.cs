/*
 * Page property kinds with explicit numeric codes: 1 to 13 run in sequence, then the codes jump to
 * 26 and 27, and Unknown is 0, the default value.
 */
namespace EPiServerOMAConnector.Common.BusinessLogic
{
    public enum PagePropertyType
    {
        Unknown = 0,
        String = 1,
        Text = 2,
        Image = 3,
        InternalLink = 4,
        Container = 5,
        Number = 6,
        Boolean = 7,
        Date = 8,
        Headline = 9,
        List = 10,
        OptionList = 11,
        Media = 12,
        ReferenceLink = 13, 
        Url = 26,
        PageType = 27
    }
}
