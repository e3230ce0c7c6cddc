// Stand-in for the host game's debug actions menu attribute (DebugActionAttribute, DebugActionType).
using System;

namespace LudeonTK
{
    public enum DebugActionType { Action, ToolMap, ToolMapForPawns, ToolWorld }

    [AttributeUsage(AttributeTargets.Method)]
    public partial class DebugActionAttribute : Attribute
    {
        public string category;
        public string name;
        public DebugActionType actionType;
        public DebugActionAttribute(string category = null, string name = null) { this.category = category; this.name = name; }
    }
}
