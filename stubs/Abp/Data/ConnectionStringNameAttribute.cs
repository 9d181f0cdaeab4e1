// Stand-in for Volo.Abp.Data's ConnectionStringNameAttribute (not served by the package registry):
// names the connection string a DbContext uses; "Default" when a context has none.
using System.Reflection;

namespace Volo.Abp.Data;

[AttributeUsage(AttributeTargets.Class)]
public class ConnectionStringNameAttribute : Attribute
{
    public const string DefaultName = "Default";

    public string Name { get; }

    public ConnectionStringNameAttribute(string name)
    {
        Name = name;
    }

    public static string GetConnStringName(Type type)
    {
        return type.GetCustomAttribute<ConnectionStringNameAttribute>()?.Name ?? DefaultName;
    }
}
