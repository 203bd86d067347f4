/*
 * Exposes a configuration's values as one non-generic dictionary.
 */
using System.Collections;

namespace vs.com.dalbero.evdalor.telrerel.dci.ped.itf
{
    public interface IDCIConfiguration
    {
        IDictionary GlobalParamMap { get; }
    }
}
