/*
 * Logging contract: Exception takes a seller code and a message, while ExceptionPost and
 * PostExceptionExtended read their exception objects from the request body through FromBody. MyIp
 * and MyIpForUmbraco take only a seller code.
 */
using Hermes.Data.EntityFramework.ZalradorServices;
using Hermes.Data.Interface;
using Hermes.Data.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Net.Http;

namespace Hermes.Data.Interface
{
    public interface ILoggerController 
    {
        void Exception(int CodConc, string Message);
        /// <summary>
        /// Aggiungo una eccezione registrata dal Client
        /// </summary>
        void ExceptionPost([Microsoft.AspNetCore.Mvc.FromBody] PostException excep);
        void MyIp(int CodConc);
        void MyIpForUmbraco(int CodConc);
        void PostExceptionExtended([FromBody] ExceptionExtended excep);
    }
}
