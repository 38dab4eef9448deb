/*
 * Abstract base for managers that checks the caller's credentials against the configured ASP.NET
 * membership provider when it is constructed. A subclass instance exists only for a user who
 * validates; otherwise the constructor throws AuthenticationException and no manager is returned.
 */
using log4net;
using System.Security.Authentication;
using System.Web.Security;
using EPiServerOMAConnector.Common.DataContracts;

namespace EPiServerOMAConnector.Common.BusinessLogic
{
    public abstract class BaseManager
    {
        /// <summary>
        /// The logger is named after BaseManager itself rather than the derived type, and one
        /// instance is shared by every subclass.
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private UserCredentials _userCredentials;
        protected UserCredentials User
        {
            get { return _userCredentials; }
        }

        public BaseManager(UserCredentials userCredentials)
        {
            _userCredentials = userCredentials;

            bool userIsValid = ValidateUser(User);

            if (!userIsValid)
                throw new AuthenticationException("Invalid user.");
        }

        /// <summary>
        /// Static, so callers can check credentials without building a manager.
        /// </summary>
        public static bool ValidateUser(UserCredentials userCredentials)
        {
            return Membership.ValidateUser(userCredentials.Username, userCredentials.Password);
        }


    }
}
