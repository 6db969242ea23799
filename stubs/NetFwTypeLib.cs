// Stand-in for the Windows Firewall COM type library (NetFwTypeLib): the interfaces and
// members the custom actions call. The firewall policy is a COM class that only Windows
// provides, so nothing here implements them.
using System.Collections;

namespace NetFwTypeLib
{
    public interface INetFwPolicy2
    {
        INetFwRules Rules { get; }
    }

    public interface INetFwRules : IEnumerable
    {
        void Remove(string name);
    }

    public interface INetFwRule
    {
        string Name { get; }
    }
}
