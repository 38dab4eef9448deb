using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.Security;
using EPiServer;
using EPiServer.Security;
using EPiServerOMAConnector.Common.BusinessLogic;
using EPiServerOMAConnector.Common.DataContracts;

namespace EPiServerOMAConnector9.BusinessLogic
{
	public class UserManager : BaseManager
	{
		public UserManager(UserCredentials userCredentials) : base(userCredentials) { }

		/// <summary>
		/// Creates a new user in the CMS
		/// </summary>
		/// <param name="user"></param>
		/// <returns></returns>
		public bool MigrateUser(UserData user)
		{
			// Create user
			MembershipUser newUser = Membership.CreateUser(user.Username, user.Password, user.Email);
			//Update user
			if (newUser != null)
			{
				// Comment and approval are set after creation and only persist through UpdateUser.
				newUser.Comment = user.Comment;
				newUser.IsApproved = user.Active;
				Membership.UpdateUser(newUser);
				return true;
			}
			// Returned only when CreateUser gives back null.
			return false;
		}

		/// <summary>
		/// Gets a list of users in the CMS
		/// </summary>
		/// <returns></returns>
		public IList<UserData> GetUserList()
		{
			// get users
			MembershipUserCollection epiMemberUserList = Membership.GetAllUsers();
			// create list
			List<UserData> dcUser = new List<UserData>();
			// fill list
			foreach (MembershipUser epiMembershipUser in epiMemberUserList)
			{
				// Only users whose provider key is a Guid are returned, since UserData carries a
				// Guid; users with other key types are left out.
				if (epiMembershipUser.ProviderUserKey is Guid)
				{
					// Add epiMembershipUser to list
					UserData user = new UserData();
					user.Guid = (Guid)epiMembershipUser.ProviderUserKey;
					user.Username = epiMembershipUser.UserName;
					user.Comment = epiMembershipUser.Comment;
					user.Email = epiMembershipUser.Email;
					user.Active = epiMembershipUser.IsApproved;

					dcUser.Add(user);
				}
			}
			// Ordered by user name with a culture-sensitive comparison; a null name sorts first.
			dcUser.Sort(delegate (UserData x, UserData y)
			{
				return String.Compare(x.Username, y.Username);
			});

			return dcUser;
		}

		/// <summary>
		/// Gets all user roles.
		/// </summary>
		/// <returns></returns>
		public IList<UserRole> GetRoleList()
		{
			// get roles
			IList<RoleItem> CMSAllRoles = RoleProviderUtility.GetAllRolesWithProviders();
			// create list
			List<UserRole> dcRoles = new List<UserRole>();
			// fill list

			foreach (RoleItem epiMembershipRole in CMSAllRoles)
			{
				UserRole dcRole = new UserRole()
				{
					RoleName = epiMembershipRole.RoleName,
					ProviderName = epiMembershipRole.ProviderName
				};
				dcRoles.Add(dcRole);
			}
			// Roles with the same name from different providers end up adjacent, in no guaranteed
			// order.
			dcRoles.Sort(delegate (UserRole x, UserRole y)
			{
				return String.Compare(x.RoleName, y.RoleName);
			});

			return dcRoles;
		}
	}
}
