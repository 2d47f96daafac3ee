using Hermes.Data.EntityFramework.PelneriaCars;
using Hermes.Data.Interface;
using Microsoft.AspNetCore.Http;
using Philoctetes.Model;
using System.Collections.Generic;

namespace Hermes.Data.Interface
{
    public interface IUmbracoLanguageController
    { 
        /// <param name="idDealer">Codice concessionario</param>
        /// <param name="language">Lingua: Se null o whitespace ritorna tutte le lingue. Altrimenti solo quella specificata</param>
        List<UmbracoLanguageDictionary> GetLanguage(int idDealer, string language = null);
    }
}
