// Sign-in stand-in for the site's membership and roles: members and roles kept in memory, the
// first administrator (administrator, administratorPassword) and the roles (roles, separated by
// commas) given as the providers' settings in the site's config. Passwords are checked for real.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web.Security;

namespace SignInStandIn
{
    public class InMemoryMembershipProvider : MembershipProvider
    {
        private readonly Dictionary<string, MembershipUser> _users = new Dictionary<string, MembershipUser>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _passwords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(name, config);
            CreateUser(config["administrator"], config["administratorPassword"], null, null, null, true, null, out MembershipCreateStatus status);
        }

        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
        {
            lock (_users)
            {
                if (string.IsNullOrEmpty(username) || _users.ContainsKey(username))
                    status = string.IsNullOrEmpty(username) ? MembershipCreateStatus.InvalidUserName : MembershipCreateStatus.DuplicateUserName;
                else if (string.IsNullOrEmpty(password))
                    status = MembershipCreateStatus.InvalidPassword;
                else
                {
                    status = MembershipCreateStatus.Success;
                    _passwords[username] = password;
                    return _users[username] = new MembershipUser(Name, username, providerUserKey ?? Guid.NewGuid(), email, null, null, isApproved, false, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.MinValue);
                }
                return null;
            }
        }

        public override bool ValidateUser(string username, string password)
        {
            lock (_users)
                return username != null && _users.TryGetValue(username, out MembershipUser user) && user.IsApproved && _passwords[username] == password;
        }

        public override void UpdateUser(MembershipUser user)
        {
            lock (_users)
                _users[user.UserName] = user;
        }

        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
        {
            var users = new MembershipUserCollection();
            lock (_users)
                foreach (MembershipUser user in _users.Values.Skip(pageIndex * pageSize).Take(pageSize))
                    users.Add(user);
            totalRecords = _users.Count;
            return users;
        }

        public override string ApplicationName { get; set; }
        public override bool EnablePasswordReset => false;
        public override bool EnablePasswordRetrieval => false;
        /// <summary>
        /// There is no lockout, since MaxInvalidPasswordAttempts is int.MaxValue and ValidateUser
        /// counts no failures, where SqlMembershipProvider locks a user out after five failed
        /// attempts by default.
        /// </summary>
        public override int MaxInvalidPasswordAttempts => int.MaxValue;
        public override int MinRequiredNonAlphanumericCharacters => 0;
        /// <summary>
        /// One character is enough for a password and none needs to be non-alphanumeric, below
        /// SqlMembershipProvider's defaults of seven and one.
        /// </summary>
        public override int MinRequiredPasswordLength => 1;
        public override int PasswordAttemptWindow => 0;
        public override MembershipPasswordFormat PasswordFormat => MembershipPasswordFormat.Clear;
        public override string PasswordStrengthRegularExpression => null;
        public override bool RequiresQuestionAndAnswer => false;
        public override bool RequiresUniqueEmail => false;
        public override bool ChangePassword(string username, string oldPassword, string newPassword) => throw new NotSupportedException();
        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer) => throw new NotSupportedException();
        public override bool DeleteUser(string username, bool deleteAllRelatedData) => throw new NotSupportedException();
        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords) => throw new NotSupportedException();
        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords) => throw new NotSupportedException();
        public override int GetNumberOfUsersOnline() => throw new NotSupportedException();
        public override string GetPassword(string username, string answer) => throw new NotSupportedException();
        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline) => throw new NotSupportedException();
        /// <summary>
        /// GetUser throws here, where a membership provider returns the user or null, so code that
        /// looks up the signed-in user fails.
        /// </summary>
        public override MembershipUser GetUser(string username, bool userIsOnline) => throw new NotSupportedException();
        public override string GetUserNameByEmail(string email) => throw new NotSupportedException();
        public override string ResetPassword(string username, string answer) => throw new NotSupportedException();
        public override bool UnlockUser(string userName) => throw new NotSupportedException();
    }

    public class InMemoryRoleProvider : RoleProvider
    {
        private readonly List<string> _roles = new List<string>();

        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(name, config);
            _roles.AddRange((config["roles"] ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(r => r.Trim()));
        }

        public override string[] GetAllRoles() => _roles.ToArray();

        public override string ApplicationName { get; set; }
        public override void AddUsersToRoles(string[] usernames, string[] roleNames) => throw new NotSupportedException();
        public override void CreateRole(string roleName) => throw new NotSupportedException();
        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole) => throw new NotSupportedException();
        public override string[] FindUsersInRole(string roleName, string usernameToMatch) => throw new NotSupportedException();
        /// <summary>
        /// GetRolesForUser and IsUserInRole throw here, where a role provider answers them; with
        /// role management on, a role check on a signed-in user reaches GetRolesForUser and fails.
        /// </summary>
        public override string[] GetRolesForUser(string username) => throw new NotSupportedException();
        public override string[] GetUsersInRole(string roleName) => throw new NotSupportedException();
        public override bool IsUserInRole(string username, string roleName) => throw new NotSupportedException();
        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames) => throw new NotSupportedException();
        public override bool RoleExists(string roleName) => throw new NotSupportedException();
    }
}
