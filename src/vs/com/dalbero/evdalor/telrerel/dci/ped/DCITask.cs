/*
 * Each new task builds its own configuration, copied from appSettings when the task is
 * constructed.
 */
using vs.com.dalbero.evdalor.telrerel.dci.ped.itf;

namespace vs.com.dalbero.evdalor.telrerel.dci.ped
{
    public class DCITask : IDCITask
    {
        public IDCIConfiguration ConfigInfo { get; private set; }

        public DCITask()
        {
            ConfigInfo = new DCIConfiguration();
        }
    }
}
