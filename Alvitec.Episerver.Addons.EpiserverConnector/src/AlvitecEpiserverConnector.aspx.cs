/*
 * Admin-only Episerver page, listed in the admin and config menus, that on load shows a link to
 * the connector service on the host serving the request.
 */
using EPiServer;
using EPiServer.PlugIn;
using System;
using System.Web.UI.WebControls;

namespace Alvitec.Episerver.Addons.EpiserverConnector.Plugins
{
    using EPiServer.Shell.WebForms;
    using EPiServer.Core;
    using EPiServer.Security;

    [GuiPlugIn(
        DisplayName = "Alvitec Episerver Connector",
        Area = PlugInArea.AdminMenu | PlugInArea.AdminConfigMenu,
        RequiredAccess = EPiServer.Security.AccessLevel.Administer,
        Url = "~/Plugins/AlvitecEpiserverConnector.aspx")]
    public class AlvitecEpiserverConnector : ContentWebFormsBase
    {
        protected HyperLink LinkUrl;

        protected void Page_Load(object sender, EventArgs e)
        {
            var leftPart = Request.Url.GetLeftPart(UriPartial.Authority);
            var linkUrl = $"{leftPart}/AlvitecEpiserverConnector.svc";
            LinkUrl.NavigateUrl = linkUrl;
            LinkUrl.Text = linkUrl;
        }
    }
}
