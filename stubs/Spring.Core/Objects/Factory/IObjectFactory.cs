// Stand-in for Spring.NET (Spring.Core), which no registry here serves: only what the project calls.
namespace Spring.Objects.Factory
{
    public interface IObjectFactory
    {
        object GetObject(string name);
    }
}
