/*
 * Gives the connector's managers lazily resolved EPiServer repositories on top of the Common base
 * manager, which receives the user credentials. Each repository is fetched from
 * ServiceLocator.Current on first access and cached in a field of that manager instance. Repeated
 * use within one manager reuses that instance. A manager that never touches a repository never
 * resolves it.
 */
using EPiServer;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using System.Web;
using EPiServerOMAConnector.Common.DataContracts;

namespace EPiServerOMAConnector9.BusinessLogic
{
    public abstract class BaseManager : EPiServerOMAConnector.Common.BusinessLogic.BaseManager
    {
        private PageTypeRepository _pageTypeRepository;
        private IPropertyDefinitionRepository _propertyDefinitionRepository;
        private IContentRepository _contentRepository;
        private CategoryRepository _categoryRepository;
        private BlockTypeRepository _blockTypeRepository;

        protected IContentRepository ContentRepository
        {
            get
            {
                if (_contentRepository == null)
                    _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
                return _contentRepository;
            }
        }

        /// <summary>
        /// Unlike the other repository properties, this one is public, so code outside the manager
        /// hierarchy can read it.
        /// </summary>
        public CategoryRepository CategoryRepository
        {
            get
            {
                if (_categoryRepository == null)
                    _categoryRepository = ServiceLocator.Current.GetInstance<CategoryRepository>();
                return _categoryRepository;
            }
        }
        protected PageTypeRepository CurrentPageTypeRepository
        {
            get
            {
                if (_pageTypeRepository == null)
                    _pageTypeRepository = ServiceLocator.Current.GetInstance<PageTypeRepository>();
                return _pageTypeRepository;
            }
        }

        protected BlockTypeRepository CurrentBlockTypeRepository
        {
            get
            {
                if (_blockTypeRepository == null)
                    _blockTypeRepository = ServiceLocator.Current.GetInstance<BlockTypeRepository>();
                return _blockTypeRepository;
            }
        }

        protected IPropertyDefinitionRepository CurrentPropertyDefinitionRepository {
            get
            {
                if (_propertyDefinitionRepository == null)
                    _propertyDefinitionRepository = ServiceLocator.Current.GetInstance<IPropertyDefinitionRepository>();
                return _propertyDefinitionRepository;
            }
        }

        #region Constructor

        /// <summary>
        /// Credentials go to the Common base; this class adds no state of its own beyond the cached
        /// repositories.
        /// </summary>
        public BaseManager(UserCredentials userCredentials) :base(userCredentials)
        {
        }

        #endregion
    }
}
