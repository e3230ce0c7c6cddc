/*
 * Marker attribute with no members, allowed on methods and constructors and placed on the
 * mood-break prefix.
 */
using System;

namespace BraveVio;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
public class ReloadableAttribute : Attribute;
