namespace Microsoft.CodeAnalysis
{
    using System;

    [Embedded]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
#if MICROSOFT_CODEANALYSIS_EMBEDDEDATTRIBUTE_PUBLIC
    public
#else
    internal
#endif
    sealed class EmbeddedAttribute : Attribute
    {
    }
}
