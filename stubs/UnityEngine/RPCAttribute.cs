// Stands in for the engine's [RPC] attribute: marks methods a NetworkView may call by name.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class RPC : Attribute
    {
    }
}
