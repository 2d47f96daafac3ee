/*
 * Booking calls by vehicle id; SetBooked is marked Obsolete, and SetBookedAndJob's clearCache
 * defaults to true.
 */
using Microsoft.AspNetCore.Http;
using System;

namespace Hermes.Data.Interface
{
    public interface IBookController 
    {
        [Obsolete]
        void SetBooked(long IDVehicle);
        void SetBookedAndJob(long IDVehicle, bool clearCache = true);
    }
}
