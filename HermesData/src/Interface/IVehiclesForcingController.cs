/*
 * Forcing contract: ForcingVehicle and ResetForcing take input models and return a
 * PostModelResponse, while GetAllForced lists VehiclesForcing rows for one seller code.
 */
using Hermes.Data.EntityFramework.PelneriaCars;
using Hermes.Data.Model;
using Philoctetes.Model;
using Zalrador.Core.Interfaces.ControllerInterfaces;
using System.Collections.Generic;

namespace Hermes.Data.Interface
{
    public interface IVehiclesForcingController
    {
        PostModelResponse ForcingVehicle(ForcingVehicleInput model);
        PostModelResponse ResetForcing(ResetForcingInput model);
        List<VehiclesForcing> GetAllForced(int codConc);
    }
}
