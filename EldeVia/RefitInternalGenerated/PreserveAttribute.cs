/*
 * Declares the Preserve attribute, which the Xamarin linker recognises by name so that the types
 * and members it marks are not stripped.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace EldeVia.RefitInternalGenerated
{
    [ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate)]
    sealed class PreserveAttribute : Attribute
    {
        /// <summary>
        /// AllMembers asks the linker to keep every member of a marked type.
        /// </summary>
        public bool AllMembers;

        public bool Conditional;
    }
}
