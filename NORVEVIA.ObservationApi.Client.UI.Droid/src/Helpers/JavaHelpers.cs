namespace NORVEVIA.ObservationApi.Client.UI.Droid.Helpers.JavaHelpers
{
    /// <summary>
    /// Carries .NET objects through Java APIs that take Java objects (a filter's results).
    /// </summary>
    public static class JavaObjectExtensions
    {
        public static Java.Lang.Object ToJavaObject<T>(this T obj)
        {
            return new JavaHolder(obj);
        }

        /// <summary>
        /// The carried object, or the default when the Java object carries no T.
        /// </summary>
        public static T ToNetObject<T>(this Java.Lang.Object obj)
        {
            var holder = obj as JavaHolder;
            if (holder != null && holder.Instance is T instance)
            {
                return instance;
            }
            return default(T);
        }
    }

    public class JavaHolder : Java.Lang.Object
    {
        public JavaHolder(object instance)
        {
            Instance = instance;
        }

        public object Instance { get; }
    }
}
