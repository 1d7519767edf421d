// Stand-in for the Android host: the attributes and hooks of Xamarin's generated resource designers.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
