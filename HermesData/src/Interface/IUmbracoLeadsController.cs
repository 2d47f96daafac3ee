/*
 * Lead contract: GetLeads returns a list for one seller code, while InsertLead and InsertLeads
 * bind one lead or a list from the request body and each answer with a PostModelResponse.
 */
using Hermes.Data.EntityFramework.PelneriaCars;
using Hermes.Data.Model;
using Hermes.Data.Model.Dealer;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Philoctetes.Model;
using Zalrador.Core.Interfaces.ControllerInterfaces;
using System.Collections.Generic;

namespace Hermes.Data.Interface
{
     
    public interface IUmbracoLeadsController 
    {
        List<UmbracoLeads> GetLeads(int CodConc);
        PostModelResponse InsertLead([Microsoft.AspNetCore.Mvc.FromBody] UmbracoLeads lead);
        PostModelResponse InsertLeads([Microsoft.AspNetCore.Mvc.FromBody] List<UmbracoLeads> leads);
    }
}
