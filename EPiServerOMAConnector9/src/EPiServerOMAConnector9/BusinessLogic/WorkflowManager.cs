/*
 * A BaseManager subclass that only passes the caller's credentials to its base constructor and
 * adds nothing else.
 */
using EPiServer;
using EPiServerOMAConnector.Common.BusinessLogic;
using EPiServerOMAConnector.Common.DataContracts;

namespace EPiServerOMAConnector9.BusinessLogic
{
	public class WorkflowManager : BaseManager
	{
		public WorkflowManager(UserCredentials userCredentials) : base(userCredentials) { }
	}
}
