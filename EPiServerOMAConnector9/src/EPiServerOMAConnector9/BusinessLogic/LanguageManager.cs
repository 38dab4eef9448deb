/*
 * Lists the languages that the host's language branch repository reports as enabled, copying each
 * branch's id, language code and name into a connector Language contract, in the order the
 * repository gives them.
 */
using System.Collections.Generic;
using System.Linq;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using EPiServerOMAConnector.Common.DataContracts;

namespace EPiServerOMAConnector9.BusinessLogic
{
    public class LanguageManager : BaseManager
    {
        public LanguageManager(UserCredentials userCredentials) : base(userCredentials) { }

        /// <summary>
        /// Gets the site's enabled languages
        /// </summary>
        public List<Language> GetAll()
        {
            return ServiceLocator.Current.GetInstance<ILanguageBranchRepository>().ListEnabled()
                .Select(language => new Language { Id = language.ID, Code = language.LanguageID, Name = language.Name })
                .ToList();
        }
    }
}
