// Stand-in for the host game's marker of fields that are not saved (UnsavedAttribute).
using System;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Field)]
    public partial class UnsavedAttribute : Attribute
    {
        public bool allowLoading;
        public UnsavedAttribute(bool allowLoading = false) { this.allowLoading = allowLoading; }
    }
}
