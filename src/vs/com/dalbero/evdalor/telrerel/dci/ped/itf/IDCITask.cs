/*
 * Lets callers reach a task's configuration without knowing the task's concrete type.
 */
namespace vs.com.dalbero.evdalor.telrerel.dci.ped.itf
{
    public interface IDCITask
    {
        IDCIConfiguration ConfigInfo { get; }
    }
}
