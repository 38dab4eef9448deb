/*
 * A user control that renders the contents listed in a page property named after the control's ID.
 * The property value is split on ';', and each part is read as a content GUID or, failing that, as
 * a page reference. For each resolved page, its page type's FileName is recorded in LoadingData
 * against the content id. Render then loads each recorded file as a user control, passes the id to
 * the control's base-type constructor by reflection, adds the control to the PlaceHolder child
 * created in CreateChildControls and renders it into the output.
 */
using System;
using System.Collections.Generic;
using EPiServer.Core;
using EPiServer.Web;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Reflection;
using EPiServer.ServiceLocation;
using EPiServer.DataAbstraction;
using EPiServerOMAConnector9.BusinessLogic;
using EPiServer;

namespace EPiServerOMAConnector9.PresentationComponents
{
    public class PlaceholderLoader : EPiServer.UserControlBase
    {
        public Dictionary<string, string> LoadingData { get; set; }       
        
        protected override void Render(HtmlTextWriter output)
        {
            // Without a current page nothing is rendered, and LoadingData is left as it was.
            if (CurrentPage == null) return;

            LoadingData = new Dictionary<string, string>();

             
            // The control's ID doubles as the name of the page property to read.
            PropertyData property = CurrentPage.Property[this.ID];

            if (property == null || property.Value == null) return ;

            var elements = Convert.ToString(property.Value);
            if (string.IsNullOrEmpty(elements)) return ;

            // Split keeps empty parts, so "a;;b" yields three entries; any part that cannot be
            // resolved is dropped silently by the outer catch.
            var splitElements = elements.Split(";".ToCharArray());
            if (splitElements.Length < 1) return ;

            foreach (string element in splitElements)
            {
                try
                {
                    ContentReference content;

                    try
                    {
                        // A part that is not a GUID throws here and is retried as a page reference
                        // string.
                        Guid guid = new Guid(element);
                        content = PermanentLinkUtility.FindContentReference(guid);
                    }
                    catch (Exception)
                    {
                        content = new PageReference(element);
                    }

                    var contentData = DataFactory.Instance.GetPage(content.ToPageReference());
                    var contentTypeRepository = ServiceLocator.Current.GetInstance<PageTypeRepository>();
                    var contentType = contentTypeRepository.Load(contentData.PageTypeID);

                    var fileName = contentType.FileName;
                    // The content id becomes the dictionary key. A repeated id makes Add throw,
                    // which the outer catch swallows, so only its first occurrence is kept.
                    var contentId = content.ID.ToString();

                    if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(contentId)) {
                        continue;
                    }

                    LoadingData.Add(contentId, fileName);   
                }
            catch (Exception) { }
            }

            //load the controls
            if (LoadingData.Count == 0) return ;

            foreach (var item in LoadingData)
            {               
                 
                // A null control ends the loop, so entries after it are not rendered.
                UserControl control = LoadControl(item.Value, item.Key);
                if (control == null) return ;

                //Add controls to page
                if (this.HasControls())
                {
                    PlaceHolder container = new PlaceHolder();

                    // The loaded control is added to each PlaceHolder found among the children. It
                    // is then rendered straight into output, and only when this control has
                    // children.
                    foreach (Control contentControl in this.Controls)
                    {
                        if (contentControl is PlaceHolder)
                        {
                            container = contentControl as PlaceHolder;
                            container.Controls.Add(control);                            
                        }
                    }

                    control.RenderControl(output);
                }
            }   
        }    

        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "Execution")]       
        protected override void CreateChildControls()
        {
            // This PlaceHolder is the container Render looks for when placing loaded controls.
            Controls.Add(new PlaceHolder());
        }

        private UserControl LoadControl(string userControlPath, params object[] constructorParameters)
        {
            List<Type> constParamTypes = new List<Type>();
            foreach (object constParam in constructorParameters)
            {                
                try
                {
                    constParamTypes.Add(constParam.GetType());
                }
                catch (Exception) { }
            }

            // When no parameter types were collected, the method returns null, and Render stops
            // loading.
            if (constParamTypes == null || constParamTypes.Count == 0) return null;

            UserControl ctl = Page.LoadControl(userControlPath) as UserControl;

            // Find the relevant constructor
            ConstructorInfo constructor = ctl.GetType().BaseType.GetConstructor(constParamTypes.ToArray());

            //And then call the relevant constructor
            if (constructor == null)
            {
                // The constructor is looked up on the control's base type by argument types, e.g.
                // (string) for a content id. If none matches, this exception propagates, since
                // Render does not catch it.
                throw new MemberAccessException("The requested constructor was not found on : " + ctl.GetType().BaseType.ToString());
            }
            else
            {
                // Invoking a ConstructorInfo with a target object runs that constructor on the
                // already loaded control, so the id reaches it without creating a new instance.
                constructor.Invoke(ctl, constructorParameters);
            }

            // Finally return the fully initialized UC
            return ctl;
        }       

    }
}
