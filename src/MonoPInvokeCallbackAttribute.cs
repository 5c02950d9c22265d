using System;

/// <summary>
/// MonoPInvokeCallbackAttribute used for IL2CPP platform only.
/// </summary>
public sealed class MonoPInvokeCallbackAttribute : Attribute
{
    /// <summary>
    /// MonoPInvokeCallbackAttribute Constructor.
    /// </summary>
    public MonoPInvokeCallbackAttribute(System.Type type)
    {
    }
}
