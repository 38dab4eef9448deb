/*
 * Holds only a content repository resolved from the EPiServer service locator at construction; no
 * member of the class uses it.
 */
using EPiServerOMAConnector.Common.BusinessLogic;
using EPiServerOMAConnector.Common.DataContracts;
using EPiServer.Core;
using EPiServer.ServiceLocation;


namespace EPiServerOMAConnector9.BusinessLogic
{
  public class TestEpi8
  {

    EPiServer.IContentRepository _contentRepository = ServiceLocator.Current.GetInstance<EPiServer.IContentRepository>();
    public TestEpi8() { }
  } 
}
