namespace System.Runtime.CompilerServices
{
    using Microsoft.CodeAnalysis;
    using System;

#if SYSTEM_RUNTIME_COMPILERSERVICES_ISREADONLYATTRIBUTE_PUBLIC
    public
#else
    internal
#endif
    sealed class IsReadOnlyAttribute : Attribute
    {
    }
}
