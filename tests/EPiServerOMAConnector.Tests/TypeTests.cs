/*
 * Checks how migrated page and block types are stored and read back. Page type definitions lose
 * spaces in their names and keep their type numbers, and the type list is sorted by name.
 * Templates are written as files under the example site's Templates folder, each with a
 * code-behind whose namespace and class the template's Inherits names. Block type names may carry
 * a bracketed folder, which is split off into FolderName.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EPiServerOMAConnector.Common.BusinessLogic;
using EPiServerOMAConnector.Common.DataContracts;
using Xunit;
using static EPiServerOMAConnector.Tests.Site;

namespace EPiServerOMAConnector.Tests
{
    public class TypeTests
    {
        [Fact]
        public void MigratedPageTypeReadsBackWithItsDefinitionsInTheSortedList()
        {
            Guid guid = NewPageType(Unique("Article"), null, Definition("Main Body", PagePropertyType.Text), Definition("Published", PagePropertyType.Date));

            PageType pageType = Service.GetPageType(Admin, guid);
            // The space in "Main Body" is dropped from the stored name.
            Assert.Equal(new[] { "MainBody", "Published" }, pageType.PageDefinitions.Select(d => d.Name));
            // Text and Date read back as 2 and 8.
            Assert.Equal(new[] { 2, 8 }, pageType.PageDefinitions.Select(d => d.ElementType));
            var names = Service.GetPageTypeList(Admin).Select(t => t.Name).ToList();
            Assert.Equal(names.OrderBy(n => n, StringComparer.CurrentCulture), names);
        }

        [Fact]
        public void TemplatesAreWrittenWithCodeBehindWhoseClassTheyInherit()
        {
            string name = Unique("Landing");
            // One type per directive; the Page template gets an absolute folder and the Control
            // template a relative one, and both must still land under the site's Templates folder.
            foreach (string directive in new[] { "Page", "Control" })
                NewPageType("[Migrated] " + name + directive, new PageTypeTemplate
                {
                    Name = "Main",
                    Folder = directive == "Page" ? Path.Combine(Folder, "Templates/Pages/") : "Templates/Pages/",
                    Content = "<%@ " + directive + " Language=\"C#\" CodeFile=\"[@codefile]\" Inherits=\"[@inherits]\" %>"
                });

            // A Page directive is written to Pages as .aspx and a Control to UserControls as
            // .ascx, whatever Folder said, named by the type name without its "[Migrated] "
            // prefix, then "-" and the template name.
            foreach (string fileName in new[] { "Pages/" + name + "Page-Main.aspx", "UserControls/" + name + "Control-Main.ascx" })
            {
                string template = File.ReadAllText(Path.Combine(Folder, "Templates", fileName));
                string codeBehind = File.ReadAllText(Path.Combine(Folder, "Templates", fileName + ".cs"));
                Assert.Contains("CodeFile=\"" + Path.GetFileName(fileName) + ".cs\"", template);
                string inherits = Regex.Match(template, "Inherits=\"([^\"]+)\"").Groups[1].Value;
                // Inherits must equal the namespace and partial class declared in the code-behind,
                // for example N.C for namespace N and partial class C.
                Assert.Equal(inherits, Regex.Match(codeBehind, @"namespace (\S+)").Groups[1].Value + "." + Regex.Match(codeBehind, @"partial class (\w+)").Groups[1].Value);
            }
        }

        [Fact]
        public void MigratedBlockTypeReadsBackWithFolderAndName()
        {
            string name = Unique("Teaser");
            Service.MigrateBlockType(Admin, new BlockType
            {
                Name = "[Shared] " + name,
                BlockDefinitions = new[] { new BlockTypeDefinition { Name = "Heading", Caption = "Heading", ElementType = (int)BlockPropertyType.XhtmlString } }.ToList()
            });

            // The "[Shared] " prefix becomes FolderName and is removed from the listed Name.
            BlockType listed = Service.GetBlockTypeList(Admin).Single(t => t.Name == name);
            Assert.Equal("Shared", listed.FolderName);
            BlockType blockType = Service.GetBlockType(Admin, listed.Guid);
            Assert.Equal((int)BlockPropertyType.XhtmlString, blockType.BlockDefinitions.Single().ElementType);
        }

        [Fact]
        public void BlockTypeNameWithoutFolderKeepsItsWholeName()
        {
            string name = Unique("Plain");
            Service.MigrateBlockType(Admin, new BlockType { Name = name });

            // Without a bracketed folder, FolderName is empty rather than null.
            Assert.Equal("", Service.GetBlockTypeList(Admin).Single(t => t.Name == name).FolderName);
        }
    }
}
