// Stand-in for Spring.NET (Spring.Core), which no registry here serves: only what the project calls.
using Spring.Objects.Factory;

namespace Spring.Context
{
    public interface IApplicationContext : IObjectFactory
    {
    }
}
