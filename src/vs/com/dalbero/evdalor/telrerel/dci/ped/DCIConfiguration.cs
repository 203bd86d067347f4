/*
 * Copies each appSettings entry of the running program's configuration into a Hashtable when
 * constructed, so later reads and writes go to that in-memory copy instead.
 */
using System.Collections;
using System.Configuration;

using vs.com.dalbero.evdalor.telrerel.dci.ped.itf;

namespace vs.com.dalbero.evdalor.telrerel.dci.ped
{
    public class DCIConfiguration : IDCIConfiguration
    {
        public IDictionary GlobalParamMap { get; private set; }

        public DCIConfiguration()
        {
            GlobalParamMap = new Hashtable();
            foreach (string key in ConfigurationManager.AppSettings.AllKeys)
            {
                GlobalParamMap[key] = ConfigurationManager.AppSettings[key];
            }
        }
    }
}
