// Stand-in for the maker's library DSC.Core: only the attribute the game uses. It marks a
// serialized field shown read-only in the inspector, and does nothing here.
using System;

namespace DSC.Core
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyFieldAttribute : Attribute { }
}
