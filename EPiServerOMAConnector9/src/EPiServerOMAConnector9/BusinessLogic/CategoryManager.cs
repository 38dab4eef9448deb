/*
 * Converts the host's category tree to and from the connector's Category contracts through
 * CategoryRepository. Reads start at the root and turn each host category into a contract with
 * ToCategory, either as a nested tree or, through AddFlat's depth-first walk, as one flat list.
 * Migration saves a host category for each contract node under its parent, parents before
 * children, and writes the assigned Id and Guid back onto the caller's contracts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServerOMAConnector.Common.DataContracts;
using EpiCategory = EPiServer.DataAbstraction.Category;

namespace EPiServerOMAConnector9.BusinessLogic
{
    public class CategoryManager : BaseManager
    {
        public CategoryManager(UserCredentials userCredentials) : base(userCredentials) { }

        /// <summary>
        /// Gets a category by its Guid, without its subcategories
        /// </summary>
        public Category GetCategory(Guid categoryGuid)
        {
            EpiCategory category = CategoryRepository.Get(categoryGuid);
            // An unknown Guid gives null, and Categories is left null even when the category has
            // children.
            return category == null ? null : ToCategory(category, false);
        }

        /// <summary>
        /// Gets the categories nested through Category.Categories
        /// </summary>
        public IList<Category> GetCategoryList()
        {
            return CategoryRepository.GetRoot().Categories.Select(category => ToCategory(category, true)).ToList();
        }

        /// <summary>
        /// Gets all categories, not nested
        /// </summary>
        public IList<Category> GetCategoryFlatList()
        {
            var categories = new List<Category>();
            // The list is in depth-first order: a root with children A (which has child A1) and B
            // gives A, A1, B.
            AddFlat(CategoryRepository.GetRoot(), categories);
            return categories;
        }

        /// <summary>
        /// Creates the category with its subcategories, and returns it with Id and Guid set
        /// </summary>
        public Category MigrateCategory(Category category)
        {
            // With the root as parent, the tree becomes top-level, and the argument itself is
            // filled in and returned.
            MigrateCategory(category, CategoryRepository.GetRoot());
            return category;
        }

        public void DeleteCategory(Category category)
        {
            EpiCategory epiCategory = CategoryRepository.Get((int)category.Id);
            if (epiCategory != null)
                CategoryRepository.Delete(epiCategory);
        }

        private void MigrateCategory(Category category, EpiCategory parent)
        {
            var newCategory = new EpiCategory(parent, category.Name);
            // Save gives newCategory its ID and GUID, so it has to come before they are copied
            // onto the contract, and each parent is saved before its children.
            CategoryRepository.Save(newCategory);
            category.Id = newCategory.ID;
            category.Guid = newCategory.GUID;
            if (category.Categories != null)
                foreach (Category subcategory in category.Categories)
                    MigrateCategory(subcategory, newCategory);
        }

        private static void AddFlat(EpiCategory parent, List<Category> categories)
        {
            foreach (EpiCategory category in parent.Categories)
            {
                categories.Add(ToCategory(category, false));
                AddFlat(category, categories);
            }
        }

        private static Category ToCategory(EpiCategory category, bool nested)
        {
            return new Category
            {
                Id = category.ID,
                Guid = category.GUID,
                Name = category.Name,
                Categories = nested ? category.Categories.Select(subcategory => ToCategory(subcategory, true)).ToList() : null
            };
        }
    }
}
