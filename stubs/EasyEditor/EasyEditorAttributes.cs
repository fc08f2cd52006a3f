// Stand-in for EasyEditor: inspector grouping and visibility attributes; they only carry their values.
using System;

namespace EasyEditor
{
    [AttributeUsage(AttributeTargets.All)]
    public class InspectorAttribute : Attribute
    {
        public string group = "";
    }

    [AttributeUsage(AttributeTargets.All)]
    public class VisibilityAttribute : Attribute
    {
        public readonly string id;
        public readonly object[] values;

        public VisibilityAttribute(string id, params object[] values)
        {
            this.id = id;
            this.values = values;
        }
    }
}
