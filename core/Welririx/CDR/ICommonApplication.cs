using Welririx.Core.Business;

namespace Welririx.CDR
{
    /// <summary>A record of a community development module that belongs to an application.</summary>
    public interface ICommonApplication : IComponent
    {
        IApplication Application { get; }
    }

    /// <summary>An application of a community development module.</summary>
    public interface IApplication : IComponent
    {
        int ApplicationKey { get; }
    }
}
