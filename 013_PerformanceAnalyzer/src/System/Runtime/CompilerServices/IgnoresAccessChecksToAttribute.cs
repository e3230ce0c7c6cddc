using System;
using System.Runtime.CompilerServices;

// ReSharper disable once CheckNamespace
namespace System.Runtime.CompilerServices;

/// <summary>
/// This attribute can be used by code generators to ignore all member access checks
/// when compiling the source code against the assembly.
/// https://docs.microsoft.com/en-us/dotnet/api/system.runtime.compilerservices.ignoresaccesschecksto
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
internal sealed class IgnoresAccessChecksToAttribute : Attribute
{
    /// <summary>
    /// Creates a new instance of the attribute.
    /// </summary>
    /// <param name="assemblyName">The name of the assembly to which the attribute should be applied to</param>
    internal IgnoresAccessChecksToAttribute(string assemblyName)
    {
    }
}
