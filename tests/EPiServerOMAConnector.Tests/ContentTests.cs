/*
 * Drives page operations on the running example site through the shared channel and helpers in
 * Site. Each test makes its own uniquely named pages under the tree root, so tests running in
 * parallel or on a reused site don't collide. Pages are created with CreatePage, and a page is
 * read back by id, optionally in a language, to check names, property values, children and flags.
 * CreatePage both creates and updates: sending a known Guid updates that page or adds a language
 * branch. Content areas and categories are filled through separate calls after the page exists.
 */
using System;
using System.Linq;
using System.ServiceModel;
using EPiServerOMAConnector.Common.BusinessLogic;
using EPiServerOMAConnector.Common.DataContracts;
using Xunit;
using static EPiServerOMAConnector.Tests.Site;

namespace EPiServerOMAConnector.Tests
{
    public class ContentTests
    {
        /// <summary>
        /// Set up once when the class is first used; Unique gives the type a fresh name so Single
        /// in NewPageType finds exactly one even on a site kept from earlier runs.
        /// </summary>
        static readonly Guid ArticleType = NewPageType(Unique("Article"), null,
            Definition("Heading", PagePropertyType.String), Definition("Published", PagePropertyType.Date), Definition("MainArea", PagePropertyType.Container));
        /// <summary>
        /// Subtree id 0 is the tree root, whose Guid is the parent for every page made here.
        /// </summary>
        static readonly Guid Root = Service.GetPageSubTree(Admin, 0).Guid;

        [Fact]
        public void CreatePageCreatesThePageAndUpdatesItWhenCalledWithItsGuid()
        {
            Page created = NewPage(ArticleType, Root, Field("Heading", PagePropertyType.String, "First"), Field("Published", PagePropertyType.Date, "2015-03-01"));
            Assert.NotEqual(Guid.Empty, created.Guid);

            created.Name = "Renamed";
            created.Properties["Heading"].Value = "Second";
            // Sending the created page back with its Guid updates that page instead of making a
            // second one, so the Id stays the same.
            Assert.Equal(created.Id, Service.CreatePage(Admin, created).Id);

            Page read = Service.GetPageById(Admin, created.Id, false);
            Assert.Equal("Renamed", read.Name);
            Assert.Equal("Second", read.Properties["Heading"].Value);
            Assert.Equal("2015-03-01", read.Properties["Published"].Value);
            // The property type comes back as its enum number written as text; String reads as
            // "1".
            Assert.Equal("1", read.Properties["Heading"].ElementType);

            // A Guid the site doesn't know is not rejected: the page is created and keeps the
            // given name.
            Page withNewGuid = Service.CreatePage(Admin, new Page { Guid = Guid.NewGuid(), Name = "Given guid", PageTypeGuid = ArticleType, ParentGuid = Root, LanguageCode = "en" });
            Assert.Equal("Given guid", Service.GetPageById(Admin, withNewGuid.Id, false).Name);
            // An unknown page type Guid faults on the service, which reaches the client as a
            // FaultException.
            Assert.ThrowsAny<FaultException>(() => NewPage(Guid.NewGuid(), Root));
        }

        [Fact]
        public void PopulatedPropertiesArePublishedWithThePage()
        {
            Page page = NewPage(ArticleType, Root);
            string name = page.Name;

            // PopulatePageProperties only fills values; they show up once SaveAndPublish runs, and
            // the page's name is left as it was.
            page.Properties = new[] { Field("Heading", PagePropertyType.String, "Populated") }.ToDictionary(f => f.Name);
            Service.PopulatePageProperties(Admin, page);
            Service.SaveAndPublish(Admin, page);

            Page read = Service.GetPageById(Admin, page.Id, false);
            Assert.Equal(name, read.Name);
            Assert.Equal("Populated", read.Properties["Heading"].Value);
        }

        [Fact]
        public void DateThatDoesNotParseIsNotSet()
        {
            Page page = NewPage(ArticleType, Root, Field("Published", PagePropertyType.Date, "not a date"));

            // A date that fails to parse leaves the property empty instead of faulting the create.
            Assert.Equal("", Service.GetPageById(Admin, page.Id, false).Properties["Published"].Value);
        }

        [Fact]
        public void PagesAreFoundByTreeIdAndGuid()
        {
            Page parent = NewPage(ArticleType, Root);
            Page child = NewPage(ArticleType, parent.Guid, Field("Heading", PagePropertyType.String, "Child"));

            // The root also holds other tests' pages, so only membership is checked there, while
            // the fresh parent must have exactly one child.
            Assert.Contains(Service.GetPageSubTree(Admin, 0).Children, p => p.Guid == parent.Guid);
            Assert.Equal(new[] { child.Guid }, Service.GetPageSubTree(Admin, parent.Id).Children.Select(p => p.Guid));
            Assert.Equal("Child", Service.GetChildren(Admin, parent.Guid).Single().Properties["Heading"].Value);
            Assert.Equal(child.Guid, Service.GetPageGuidById(Admin, child.Id));
            Assert.Equal(child.Id, Service.GetPageIdByGuid(Admin, child.Guid));
            // Passing true includes the children, which read.Children then holds.
            Page read = Service.GetPageById(Admin, parent.Id, true);
            Assert.Equal(parent.Id, Service.GetPageById(Admin, child.Id, false).ParentID);
            Assert.Equal(ArticleType, read.PageTypeGuid);
            Assert.Equal(new[] { child.Id }, read.Children.Select(p => p.Id));
        }

        [Fact]
        public void UnknownGuidHasNoPageId()
        {
            // An unknown Guid yields -1 rather than a fault.
            Assert.Equal(-1, Service.GetPageIdByGuid(Admin, Guid.NewGuid()));
        }

        [Fact]
        public void MissingLanguageBranchIsCreatedAndKeptApart()
        {
            Page page = NewPage(ArticleType, Root, Field("Heading", PagePropertyType.String, "English"));

            // Reading a language the page lacks still returns the page, with the same name but
            // empty property values.
            Page swedish = Service.GetPageByIdAndLanguage(Admin, page.Id, false, "sv");
            Assert.Equal(page.Name, swedish.Name);
            Assert.Equal("", swedish.Properties["Heading"].Value);

            // CreatePage with an existing Guid and another LanguageCode adds that branch; the
            // English name must stay untouched.
            Service.CreatePage(Admin, new Page { Guid = page.Guid, Name = "Svensk", LanguageCode = "sv", Properties = page.Properties });
            Assert.Equal(page.Name, Service.GetPageByIdAndLanguage(Admin, page.Id, false, "en").Name);
            Assert.Equal("Svensk", Service.GetPageByIdAndLanguage(Admin, page.Id, false, "sv").Name);
        }

        [Fact]
        public void FolderPageReadsBackAsFolder()
        {
            // A folder is created without a page type.
            Page folder = Service.CreatePage(Admin, new Page { Name = Unique("Folder"), ParentGuid = Root, IsFolder = true });

            Assert.True(Service.GetPageById(Admin, folder.Id, false).IsFolder);
            Assert.False(Service.GetPageById(Admin, NewPage(ArticleType, Root).Id, false).IsFolder);
        }

        [Fact]
        public void BlocksAndPagesAreAddedToTheSameContentArea()
        {
            string blockTypeName = Unique("Teaser");
            // Definitions take the type as an int, while the block's field below gives its type as
            // the string "2".
            Service.MigrateBlockType(Admin, new BlockType { Name = blockTypeName, BlockDefinitions = new[] { new BlockTypeDefinition { Name = "Heading", ElementType = (int)BlockPropertyType.Text } }.ToList() });
            Block block = Service.CreateBlock(Admin, new Block
            {
                Name = "Teaser",
                BlockTypeGuid = Service.GetBlockTypeList(Admin).Single(t => t.Name == blockTypeName).Guid,
                Properties = new[] { new BlockField { Name = "Heading", ElementType = "2", Value = "Teaser text" } }.ToDictionary(f => f.Name)
            });
            Page page = NewPage(ArticleType, Root);
            Page referenced = NewPage(ArticleType, Root);

            // The content is named by its Guid as a string, and a block and a page can go into the
            // same area.
            Assert.True(Service.AddRenderingToPage(Admin, page.Guid, "MainArea", block.Guid.ToString()));
            Assert.True(Service.AddRenderingToPage(Admin, page.Guid, "MainArea", referenced.Guid.ToString()));

            int blockId = Service.GetPageIdByGuid(Admin, block.Guid);
            // The area holds ids joined by ";" in the order added; the block's id is found through
            // the same GetPageIdByGuid lookup used for pages.
            Assert.Equal(blockId + ";" + referenced.Id, Service.GetPageById(Admin, page.Id, false).Properties["MainArea"].Value);
        }

        [Fact]
        public void CategoriesAreAssignedToPage()
        {
            // The category returned by the site, not the one sent, is assigned to the page.
            Category category = Service.MigrateCategory(Admin, new Category { Name = Unique("News") });
            Page page = NewPage(ArticleType, Root);
            page.Categories = new[] { category }.ToList();

            Assert.True(Service.AssignCategoriesToPage(Admin, page));
        }
    }
}
