/*
 * Carries a vehicle uid and the list of field names to reset.
 */
using System.Collections.Generic;

namespace Hermes.Data.Interface
{
    public class ResetForcingInput
    {
        public long Uid { get; set; }
        public List<string> Fields { get; set; }
    }
}
