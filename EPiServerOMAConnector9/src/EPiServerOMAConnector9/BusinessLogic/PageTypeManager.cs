/*
 * Turns page-type and block-type data contracts into EPiServer content types, and maps EPiServer
 * page types back into contracts. MigratePageType saves the new type, attaches its property
 * definitions, and then calls CreatePageTypeTemplate. That method writes an .aspx or .ascx
 * template to disk and calls CreatePageTypeCodeBehind to write the matching .cs file beside it.
 * The returned virtual path becomes the type's FileName. Reads go through LoadPageType and
 * GetPageTypeList, which convert each EPiServer property definition into a PageTypeDefinition. The
 * repositories and the log are inherited from BaseManager, which receives the caller's credentials
 * in the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using EPiServer;
using EPiServer.Core;
using EPiServerOMAConnector.Common.BusinessLogic;
using EPiServerOMAConnector.Common.DataContracts;


namespace EPiServerOMAConnector9.BusinessLogic
{
  public class PageTypeManager : BaseManager
  {
    /// <summary>
    /// Name of the page type that folder pages are created with
    /// </summary>
    public const string FOLDER_PAGETYPE_NAME = "[OMA] Folder";

    public PageTypeManager(UserCredentials userCredentials) : base(userCredentials) { }

    /// <summary>
    /// Creates a new PageType
    /// </summary>
    /// <param name="pageType"></param>
    /// <returns></returns>
    public PageType MigratePageType(PageType pageType)
    {
      EPiServer.DataAbstraction.PageType newPageType = new EPiServer.DataAbstraction.PageType();

      //Populate fields
      newPageType.Name = pageType.Name;
      newPageType.Description = pageType.Description;

      // This value is provisional: the template step further down overwrites FileName with the
      // generated path, or with an empty string when there is no template or the write fails.
      newPageType.FileName = pageType.Filename;

      if (pageType.SortIndex.HasValue)
        newPageType.SortOrder = pageType.SortIndex.Value;

      // The type is saved before any definitions are added because AddPropertyDefinitions copies
      // newPageType.ID into each definition's ContentTypeID.
      CurrentPageTypeRepository.Save(newPageType);


      //Adds Page Definitions
      if (pageType.PageDefinitions != null)
      {
        AddPropertyDefinitions(newPageType, pageType.PageDefinitions);
        // A second save persists the type together with the definitions added to its collection.
        CurrentPageTypeRepository.Save(newPageType);
      }

      // For example, a template written under the application root at
      // Templates/Pages/Article-Default.aspx gives FileName
      // "/Templates/Pages/Article-Default.aspx".
      newPageType.FileName = CreatePageTypeTemplate(pageType);
      CurrentPageTypeRepository.Save(newPageType);

      // The incoming contract is returned, not the saved EPiServer type, so its Id and Guid are
      // whatever the caller sent. Its Template.Content, however, now holds the text with the
      // [@codefile] and [@inherits] placeholders substituted.
      return pageType;
    }

    /// <summary>
    /// Creates a new BlockType with its property definitions, the way MigratePageType does
    /// </summary>
    public BlockType MigrateBlockType(BlockType blockType)
    {
      EPiServer.DataAbstraction.BlockType newBlockType = new EPiServer.DataAbstraction.BlockType();
      newBlockType.Name = blockType.Name;
      newBlockType.Description = blockType.Description;
      if (blockType.SortIndex.HasValue)
        newBlockType.SortOrder = blockType.SortIndex.Value;
      // As with page types, the block type is saved first so that its ID is available to the
      // property definitions.
      CurrentBlockTypeRepository.Save(newBlockType);

      // Block definitions are projected onto PageTypeDefinition so they can share
      // AddPropertyDefinitions with page types. Only Name, Caption, HelpText, Guid and ElementType
      // are carried over. Block types get no template files, and this method saves the type only
      // once, before the definitions are added.
      if (blockType.BlockDefinitions != null)
        AddPropertyDefinitions(newBlockType, blockType.BlockDefinitions.Select(definition => new PageTypeDefinition
        {
          Name = definition.Name,
          Caption = definition.Caption,
          HelpText = definition.HelpText,
          Guid = definition.Guid,
          ElementType = definition.ElementType
        }));

      return blockType;
    }

    /// <summary>
    /// Returns the page type that folder pages are created with, creating it when the site has none
    /// </summary>
    public EPiServer.DataAbstraction.PageType GetFolderPageType()
    {
      // The folder type is found by its fixed name. If no type has that name, one is created with
      // only the name set, saved, and that new instance is returned.
      EPiServer.DataAbstraction.PageType folderPageType = CurrentPageTypeRepository.Load(FOLDER_PAGETYPE_NAME);
      if (folderPageType == null)
      {
        folderPageType = new EPiServer.DataAbstraction.PageType();
        folderPageType.Name = FOLDER_PAGETYPE_NAME;
        CurrentPageTypeRepository.Save(folderPageType);
      }
      return folderPageType;
    }

    /// <summary>
    /// Each contract definition becomes one EPiServer PropertyDefinition. Each one is saved through
    /// the property definition repository on its own and then added to the type's collection; the
    /// caller's next save of the type stores the collection.
    /// </summary>
    private void AddPropertyDefinitions(EPiServer.DataAbstraction.ContentType newPageType, IEnumerable<PageTypeDefinition> pageDefinitions)
    {
        foreach (PageTypeDefinition pageDefinition in pageDefinitions)
        {
          EPiServer.DataAbstraction.PropertyDefinition propertyDefinition = new EPiServer.DataAbstraction.PropertyDefinition();
          //Populate fields
          //Gets rid of Spaces as EPiServer cant cope with them
          //http://world.episerver.com/Documentation/Items/Developers-Guide/Episerver-CMS/8/Content/Content-properties/
          propertyDefinition.Name = pageDefinition.Name.Replace(" ", "");
          propertyDefinition.EditCaption = pageDefinition.Caption;
          propertyDefinition.DefaultValueType = EPiServer.DataAbstraction.DefaultValueType.Inherit;
          propertyDefinition.HelpText = pageDefinition.HelpText;
          // The contract Guid is kept in SettingsID, which is where LoadPageType reads it back
          // from.
          propertyDefinition.SettingsID = pageDefinition.Guid;
          propertyDefinition.ContentTypeID = newPageType.ID;

          EPiServer.DataAbstraction.PropertyDefinitionType pageDefinitionType = new EPiServer.DataAbstraction.PropertyDefinitionType();
          // The property type is referenced only by its ID; ElementType must therefore be the ID
          // of a property type that already exists in the CMS.
          pageDefinitionType.ID = pageDefinition.ElementType;
          propertyDefinition.Type = pageDefinitionType;

          EPiServer.DataAbstraction.TabDefinition tabDefinition = new EPiServer.DataAbstraction.TabDefinition();
          // Every migrated property is placed on the tab with ID 0.
          tabDefinition.ID = 0;
          propertyDefinition.Tab = tabDefinition;

          CurrentPropertyDefinitionRepository.Save(propertyDefinition);
          newPageType.PropertyDefinitions.Add(propertyDefinition);

        }
    }

    /// <summary>
    /// Gets a page type by the passed name
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public PageType GetPageType(string name)
    {
      // Returns null when no page type has that name.
      EPiServer.DataAbstraction.PageType pageType = CurrentPageTypeRepository.Load(name);
      return pageType == null ? null : LoadPageType(pageType);
    }

    public PageType GetPageType(Guid pageTypeGuid)
    {
      EPiServer.DataAbstraction.PageType pageType = CurrentPageTypeRepository.Load(pageTypeGuid);
      return LoadPageType(pageType);
    }

    /// <summary>
    /// Gets a list of the page types
    /// </summary>
    /// <returns></returns>
    public IList<PageType> GetPageTypeList()
    {
      // create list
      List<PageType> pageTypeList = new List<PageType>();
      // fill list
      IEnumerable<EPiServer.DataAbstraction.PageType> epiPageTypeList = CurrentPageTypeRepository.List();
      // Definitions built here carry no Guid, whereas LoadPageType fills Guid from SettingsID.
      foreach (EPiServer.DataAbstraction.PageType epiPageType in epiPageTypeList)
      {
        PageType pageType = new PageType();
        pageType.Name = epiPageType.Name;
        pageType.Id = epiPageType.ID;
        pageType.Guid = epiPageType.GUID;

        pageType.PageDefinitions = new List<PageTypeDefinition>();

        foreach (EPiServer.DataAbstraction.PropertyDefinition epiProperty in epiPageType.PropertyDefinitions)
        {
          PageTypeDefinition pageDefinition = new PageTypeDefinition
          {
            Name = epiProperty.Name,
            Caption = epiProperty.EditCaption,
            DefaultValue = epiProperty.DefaultValue,
            ElementType = epiProperty.Type.ID,
            HelpText = epiProperty.HelpText,
            TypeName = epiProperty.Type.TypeName
          };
          pageType.PageDefinitions.Add(pageDefinition);
        }
        pageTypeList.Add(pageType);
      }
      // String.Compare is culture-sensitive and ranks a null name before any other name.
      pageTypeList.Sort(delegate (PageType x, PageType y)
      {
        return String.Compare(x.Name, y.Name);
      });

      return pageTypeList;
    }

    /// <summary>
    /// Creates a new PageType template and codebehind in the filesystem.
    /// </summary>
    /// <param name="pageType"></param>
    private string CreatePageTypeTemplate(PageType pageType)
    {
      // Determine name
      if (pageType.Template != null && !String.IsNullOrEmpty(pageType.Template.Content))
      {
        string extension = ".aspx";
        bool isControl = false;
        // The check is case-insensitive because the content is lowercased first, so a template
        // starting with "<%@ Control" is treated as a user control and gets .ascx.
        if (pageType.Template.Content.ToLower().Contains("<%@ control"))
        {
          extension = ".ascx";
          isControl = true;
        }


        string name = pageType.Name;
        // Strips a bracketed prefix. For example, "[OMA] Article" splits into "[OMA" and "
        // Article", and the second part trims to "Article". A name ending in "]", such as "Foo]",
        // leaves an empty name.
        if (pageType.Name.Contains("]"))
        {
          string[] textParts = pageType.Name.Split(']');
          if (textParts.Length > 1)
          {
            name = textParts[1].Trim();
          }
        }

        // For example, name "Article" with template name "Default" gives "Article-Default.aspx".
        string fileName = name + "-" + pageType.Template.Name + extension;

        // Folder is joined to the file name without a separator, so it must end with one. respath
        // uses forward slashes so that the application root, also converted to forward slashes,
        // can be stripped from it.
        string respath = pageType.Template.Folder.Replace("\\", "/") + fileName;
        string strpath = string.Empty;
        string filePath = pageType.Template.Folder + fileName;
        // Outside a hosted web application, the process's current directory stands in as the root.
        if (System.Web.Hosting.HostingEnvironment.IsHosted)
          strpath = System.Web.HttpRuntime.AppDomainAppPath.Replace(@"\", @"/");
        else
          strpath = Directory.GetCurrentDirectory().Replace(@"\", @"/");

        // For user control, alter path
        if (isControl)
        {
          // Replaces every occurrence of "Pages", so a folder such as "C:\Site\Templates\Pages\"
          // becomes "C:\Site\Templates\UserControls\".
          filePath = filePath.Replace("Pages", "UserControls");
          respath = respath.Replace("Pages", "UserControls");
        }

        // This only shortens the path when Folder is an absolute path under the root. For example,
        // "C:/Site/Templates/Pages/Article-Default.aspx" with root "C:/Site/" becomes
        // "Templates/Pages/Article-Default.aspx".
        respath = respath.Replace(strpath, string.Empty);
        var codeFile = fileName + ".cs";

        // Continuing the example, the extension, spaces, hyphens and underscores are dropped, and
        // the slashes become dots, giving "Templates.Pages.ArticleDefault".
        // CreatePageTypeCodeBehind builds the same namespace and class name, so the template's
        // inherits value matches the generated class.
        var inherits = respath.Replace(extension, string.Empty).Replace(" ", string.Empty).Replace("-", string.Empty).Replace("_", string.Empty).Replace("/", " ").Trim().Replace(" ", ".");
        pageType.Template.Content = pageType.Template.Content.Replace("[@codefile]", codeFile);
        pageType.Template.Content = pageType.Template.Content.Replace("[@inherits]", inherits);
        // Check if directory exist
        string directoryName = Path.GetDirectoryName(filePath);
        // If creating the directory fails, the error is only logged; the file write below then
        // fails as well and the method returns an empty path.
        if (!Directory.Exists(directoryName))
        {
          // Create directory
          try
          {
            Directory.CreateDirectory(directoryName);
          }
          catch (Exception ex)
          {
            log.Error(String.Format("EPiServerOMAService unable to create directory {0}", directoryName), ex);
          }
        }
        // Check if file exist
        if (!File.Exists(filePath))
        {
          // Write template file
          try
          {
            // The write happens only when no file exists at the path, so existing templates are
            // never overwritten.
            using (System.IO.FileStream fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite))
            using (System.IO.StreamWriter streamWriter = new StreamWriter(fileStream))
            {
              streamWriter.Write(pageType.Template.Content);
              streamWriter.Flush();
              streamWriter.Close();

              fileStream.Close();
            }
          }
          catch (Exception ex)
          {
            log.Error(String.Format("EPiServerOMAService error while creating template file {0}", filePath), ex);
            // Returning here skips the code-behind, and MigratePageType stores an empty FileName.
            return String.Empty;
          }
        }
        // The code-behind is attempted even when the template file already existed, and its
        // success flag is ignored.
        CreatePageTypeCodeBehind(filePath, respath, fileName);
        // Ensures a leading slash, for example "/Templates/Pages/Article-Default.aspx".
        if (respath.IndexOf('/') == 0)
          return respath;
        else
          return "/" + respath;
      }
      // A missing template, or one with empty content, produces no files and an empty path.
      return String.Empty;
    }

    /// <summary>
    /// Creates Pages' Template CodeBehind if aspx get defined as inherits
    /// </summary>
    /// <param name="filePath">path of the template file</param>
    /// <param name="resPath">path of the template file under the application root, which its inherits value is made from</param>
    /// <param name="aspxFileName">file name of the template, including its extension</param>
    /// <returns></returns>
    private bool CreatePageTypeCodeBehind(string filePath, string resPath, string aspxFileName)
    {

      // A path counts as a control if ".ascx" appears anywhere in it.
      bool isControl = filePath.Contains(".ascx");
      StringBuilder stringbuilder = new StringBuilder();
      stringbuilder.AppendLine("using EPiServer;");
      stringbuilder.AppendLine("using EPiServer.Core;");
      stringbuilder.AppendLine("using EPiServer.DataAbstraction;");
      stringbuilder.AppendLine("using EPiServer.Web.WebControls;");

      stringbuilder.AppendLine("@namespace");
      // Builds the namespace from the folder part of resPath. For example,
      // "Templates/Pages/Article-Default.aspx" minus the file name gives "Templates/Pages/", which
      // becomes "Templates.Pages". Spaces are removed before slashes turn into spaces, so only the
      // slashes end up as dots.
      string classname = resPath.Replace(aspxFileName, string.Empty).Replace(" ", string.Empty).Replace("/", " ").Trim().Replace("~", string.Empty).Replace(" ", ".")
                        .Replace("-", string.Empty).Replace("_", string.Empty);

      // Removes at most one stray dot from each end, for example when resPath begins with a slash.
      if (classname.EndsWith("."))
        classname = classname.Remove(classname.Length - 1, 1);
      if (classname.StartsWith("."))
        classname = classname.Remove(0, 1);

      classname = string.Format("namespace {0}", classname);
      // The "@class" marker is replaced with the class body in the final assembly step.
      classname += "\n{\n@class}\n";
      StringBuilder classcontent = new StringBuilder();
      string classfilename = aspxFileName;
      // For example, "Article-Default.aspx" becomes "ArticleDefault".
      classfilename = System.Text.RegularExpressions.Regex.Replace(classfilename, @"[_-]", "");
      classfilename = classfilename.Replace(" ", String.Empty);
      if (!isControl)
      {
        classfilename = classfilename.Replace(".aspx", string.Empty);
        classcontent.AppendLine(string.Format("public partial class {0} : EPiServer.TemplatePage", classfilename));
      }
      else
      {
        classfilename = classfilename.Replace(".ascx", string.Empty);
        classcontent.AppendLine(string.Format("public partial class {0} :  EPiServer.UserControlBase", classfilename));
      }
      // The "//@code" marker is where members are inserted. It is appended again after each
      // insertion so that more code can be added later.
      classcontent.AppendLine("{\n//@code\n}");
      string codequery = classcontent.ToString();

      // Controls get a PageID and a RemotePage property plus two constructors. Pages get only
      // RemotePage and a Page_Load handler.
      if (isControl)
      {
        StringBuilder strbuilder = new StringBuilder();
        StringBuilder strconstruct = new StringBuilder();
        strbuilder.AppendLine(this.AddProperty("PageID", "int"));
        strbuilder.AppendLine(this.AddProperty("RemotePage", "PageReference"));
        strconstruct.AppendLine(this.AddConstructors(classfilename));
        codequery = codequery.Replace("//@code", strbuilder.ToString() + "\n" + strconstruct.ToString() + "\n" + "//@code\n");
      }
      else
      {
        StringBuilder strbuilder = new StringBuilder();
        StringBuilder strconstruct = new StringBuilder();
        strbuilder.AppendLine(this.AddProperty("RemotePage", "PageReference"));
        strconstruct.AppendLine(this.AddOnLoad());
        codequery = codequery.Replace("//@code", strbuilder.ToString() + "\n" + strconstruct.ToString() + "\n" + "//@code\n");
      }

      // Nests the class body into the namespace block, then into the using lines at "@namespace".
      string writestring = stringbuilder.ToString().Replace("@namespace", classname.Replace("@class", codequery));
      // The code-behind sits next to the template as "<template>.cs", which is the name the
      // template's [@codefile] placeholder was given.
      string writepath = filePath + ".cs";
      // Check if file exist
      if (!File.Exists(writepath))
      {
        // Write codebehind file
        try
        {
          using (System.IO.FileStream fileStream = new System.IO.FileStream(writepath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite))
          using (System.IO.StreamWriter streamWriter = new StreamWriter(fileStream))
          {
            streamWriter.Write(writestring);
            streamWriter.Flush();
            streamWriter.Close();
            fileStream.Close();
          }
        }
        catch (Exception ex)
        {
          log.Error(String.Format("EPiServerOMAService error while creating code behind file {0}", writepath), ex);
          return false;
        }
      }
      // Also returns true when a code-behind file already existed and nothing was written.
      return true;
    }

    private string AddConstructors(string classname)
    {
      StringBuilder strbuilder = new StringBuilder();
      //Empty Constructor
      strbuilder.AppendLine("//Empty constructor");
      // Inside String.Format, "{{}}" yields an empty body "{}".
      strbuilder.AppendLine(String.Format("public {0}() {{}}", classname));

      //Constructor including remote pageid reference
      strbuilder.AppendLine("//Constructor with remote pageid reference");
      strbuilder.AppendLine(String.Format("public {0}(string id) {{", classname));
      strbuilder.AppendLine("int page;");
      // An id that does not parse leaves PageID at 0 and RemotePage unset.
      strbuilder.AppendLine("if (int.TryParse(id, out page)){");
      strbuilder.AppendLine("PageID = page;");
      // This line is not formatted, so "}}" is written literally as two braces: one closes the if
      // block and one closes the constructor.
      strbuilder.AppendLine("RemotePage = new PageReference(PageID);}}");

      return strbuilder.ToString();
    }

    private string AddOnLoad()
    {
      StringBuilder strbuilder = new StringBuilder();

      strbuilder.AppendLine(" protected void Page_Load(object sender, System.EventArgs e){");
      // The generated handler points RemotePage at the page being rendered before data binding.
      // The "//@onload_code" marker is left for further insertions.
      strbuilder.AppendLine("this.RemotePage = CurrentPage.PageLink;");
      strbuilder.AppendLine("this.DataBind();");
      strbuilder.AppendLine("//@onload_code");
      strbuilder.AppendLine("}");

      return strbuilder.ToString();
    }

    /// <summary>
    /// Unlike GetPageTypeList, this mapping also copies SettingsID into each definition's Guid.
    /// </summary>
    private PageType LoadPageType(EPiServer.DataAbstraction.PageType pageType)
    {
      // create dc
      var dcPageType = new PageType();
      dcPageType.Guid = pageType.GUID;
      dcPageType.Id = pageType.ID;
      dcPageType.Name = pageType.Name;

      dcPageType.PageDefinitions = new List<PageTypeDefinition>();

      foreach (EPiServer.DataAbstraction.PropertyDefinition epiProperty in pageType.PropertyDefinitions)
      {
        PageTypeDefinition pageDefinition = new PageTypeDefinition
        {
          Name = epiProperty.Name,
          Caption = epiProperty.EditCaption,
          DefaultValue = epiProperty.DefaultValue,
          ElementType = epiProperty.Type.ID,
          HelpText = epiProperty.HelpText,
          TypeName = epiProperty.Type.TypeName,
          Guid = epiProperty.SettingsID
        };
        dcPageType.PageDefinitions.Add(pageDefinition);
      }
      return dcPageType;
    }

    private string AddProperty(string name, string type)
    {
      // For example, ("PageID", "int") gives "public int PageID{ get; set; }".
      return String.Format("public {0} {1}{{ get; set; }}", type, name);
    }
  }
}
