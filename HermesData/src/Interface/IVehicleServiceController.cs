using Hermes.Data.EntityFramework.PelneriaCars;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using Zalrador.Core.Interfaces.ControllerInterfaces;

namespace Hermes.Data.Interface
{
    /// <summary>
    /// Il controller ha lo scopo di selezionare i veicoli e poi inviarli ai servizi esterni come eurotax, autovisura, vindecoder per ricevere testi etc
    /// </summary>
    public interface IVehicleServiceController  {
        /// <summary>
        /// Takes many codes at once but returns a single model, so the caller gets an aggregate,
        /// not one result per code.
        /// </summary>
        EurotaxModel GetEurotax(List<string> EurotaxCodes);
        EurotaxModel GetEurotaxByBrandModel(string brand, string model);
        /// <summary>
        /// All filters are optional and default to null, so calling with no arguments asks for the
        /// unfiltered list.
        /// </summary>
        List<EurotaxMoto> GetEurotaxMoto(string Marca = null, string CodiceMarca = null, string Modello = null, string CodiceModello = null, string Allestimento = null, string CodiceEurotax = null);
        /// <summary>
        /// Same optional filters as GetEurotaxMoto, returning technical data instead.
        /// </summary>
        List<EurotaxMotoDatiTecnici> GetEurotaxMotoDatiTecnici(string Marca = null, string CodiceMarca = null, string Modello = null, string CodiceModello = null, string Allestimento = null, string CodiceEurotax = null);
    }
}
