// Stand-in for the Android host: the layout inflater's work. It builds a view tree from the
// layout XML the app ships (Resources/layout/<name>.xml, see ResourceTable): an element's tag
// names a stand-in view (TextView, android.support.v7.widget.RecyclerView, ...) or one of the
// project's own views by its full .NET name; android:id="@+id/x" gives the view the id of x in
// the Resource designers; include, merge and fragment elements work as on Android. Menus come
// from Resources/menu/<name>.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace Android.StandIn
{
    internal static class LayoutBuilder
    {
        private static readonly XNamespace A = ResourceTable.AndroidNs;
        private static readonly XNamespace App = "http://schemas.android.com/apk/res-auto";
        private static readonly Dictionary<string, Type> ViewTypes = new Dictionary<string, Type>();

        public static View Inflate(Context context, int layoutId, ViewGroup root, bool attachToRoot)
        {
            var element = ResourceTable.LoadXml(layoutId, "layout").Root;
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                    throw new InvalidOperationException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                AddChildren(context, element, root);
                return root;
            }
            var view = CreateView(context, element, root);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        public static void InflateMenu(Context context, int menuId, IMenu menu)
        {
            AddMenuItems(context, ResourceTable.LoadXml(menuId, "menu").Root, menu);
        }

        private static void AddMenuItems(Context context, XElement parent, IMenu menu)
        {
            foreach (var element in parent.Elements())
            {
                // A group's own attributes, such as its id, checkableBehavior, enabled and
                // visible, are not read, so items get group id 0 unlike on Android, where they
                // take the group's id.
                if (element.Name.LocalName == "group")
                {
                    AddMenuItems(context, element, menu);
                    continue;
                }
                // Only item elements make entries, and a menu nested inside an item is never read,
                // so no submenu is built, unlike Android.
                if (element.Name.LocalName != "item")
                    continue;
                var id = (string)element.Attribute(A + "id");
                var order = (string)element.Attribute(A + "orderInCategory");
                var item = (MenuItem)menu.Add(0, id == null ? 0 : ResourceTable.GetIdOfReference(id), order == null ? 0 : int.Parse(order, CultureInfo.InvariantCulture), Resources.Text((string)element.Attribute(A + "title")));
                var icon = (string)element.Attribute(A + "icon");
                if (icon != null)
                    item.SetIcon(ResourceTable.GetIdOfReference(icon));
                var enabled = (string)element.Attribute(A + "enabled");
                if (enabled != null)
                    item.SetEnabled(enabled == "true");
                var visible = (string)element.Attribute(A + "visible");
                if (visible != null)
                    item.SetVisible(visible == "true");
                var showAsAction = (string)element.Attribute(App + "showAsAction") ?? (string)element.Attribute(A + "showAsAction");
                if (showAsAction != null)
                    item.SetShowAsAction(ParseShowAsAction(showAsAction));
                var actionViewClass = (string)element.Attribute(App + "actionViewClass") ?? (string)element.Attribute(A + "actionViewClass");
                if (actionViewClass != null)
                    item.ActionView = Construct(ResolveViewType(actionViewClass), context, new AttributeSet(element));
            }
        }

        private static ShowAsAction ParseShowAsAction(string text)
        {
            var result = ShowAsAction.Never;
            foreach (var part in text.Split('|'))
            {
                switch (part.Trim())
                {
                    case "ifRoom":
                        result |= ShowAsAction.IfRoom;
                        break;
                    case "always":
                        result |= ShowAsAction.Always;
                        break;
                    case "withText":
                        result |= ShowAsAction.WithText;
                        break;
                    case "collapseActionView":
                        result |= ShowAsAction.CollapseActionView;
                        break;
                }
            }
            return result;
        }

        private static View CreateView(Context context, XElement element, ViewGroup parent)
        {
            var view = Construct(ResolveViewType(element.Name.LocalName), context, new AttributeSet(element));
            Apply(element, view);
            view.LayoutParameters = LayoutParamsFor(element, parent);
            if (view is ViewGroup group)
                AddChildren(context, element, group);
            return view;
        }

        private static void AddChildren(Context context, XElement element, ViewGroup group)
        {
            foreach (var child in element.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "include":
                        var included = Inflate(context, ResourceTable.GetIdOfReference((string)child.Attribute("layout")), group, false);
                        // Only the include's android:id is carried over; its layout_* and
                        // visibility attributes are ignored, unlike Android, which applies them to
                        // the included view.
                        var id = (string)child.Attribute(A + "id");
                        if (id != null)
                            included.Id = ResourceTable.GetIdOfReference(id);
                        if (included != group)
                            group.AddView(included);
                        break;
                    case "fragment":
                        AddFragment(context, child, group);
                        break;
                    case "requestFocus":
                        break;
                    default:
                        group.AddView(CreateView(context, child, group));
                        break;
                }
            }
        }

        private static void AddFragment(Context context, XElement element, ViewGroup parent)
        {
            var typeName = (string)element.Attribute(A + "name") ?? (string)element.Attribute("class");
            var type = FindType(typeName) ?? throw new InvalidOperationException("Fragment class not found: " + typeName);
            var idText = (string)element.Attribute(A + "id");
            var id = idText == null ? 0 : ResourceTable.GetIdOfReference(idText);
            var tag = (string)element.Attribute(A + "tag");
            var fragment = (IHostedFragment)Activator.CreateInstance(type);
            FragmentStore store;
            if (fragment is Android.Support.V4.App.Fragment)
                store = ((Android.Support.V4.App.FragmentActivity)context).SupportFragmentManager.Store;
            else
                store = ((Android.App.Activity)context).FragmentManager.Store;
            // There is no check for an id, a tag or a parent with an id, whereas Android throws
            // when a fragment element has none of them.
            store.AddFromLayout(fragment, id, tag, parent);
            if (fragment.View != null)
                fragment.View.LayoutParameters = LayoutParamsFor(element, parent);
        }

        private static void Apply(XElement element, View view)
        {
            // Only the attributes named below are applied and style is never read, whereas
            // Android's views read every attribute they know from the layout and its style.
            foreach (var attribute in element.Attributes().Where(a => a.Name.Namespace == A))
            {
                var value = attribute.Value;
                switch (attribute.Name.LocalName)
                {
                    case "id":
                        view.Id = ResourceTable.GetIdOfReference(value);
                        break;
                    case "visibility":
                        view.Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
                        break;
                    case "enabled":
                        view.Enabled = value != "false";
                        break;
                    case "contentDescription":
                        view.ContentDescription = Resources.Text(value);
                        break;
                    case "background":
                        // Colour literals such as #fff are ignored here, whereas Android accepts
                        // them.
                        if (value.StartsWith("@", StringComparison.Ordinal))
                            view.SetBackgroundResource(ResourceTable.GetIdOfReference(value));
                        break;
                    case "text":
                        if (view is TextView textView)
                            textView.Text = Resources.Text(value);
                        break;
                    case "hint":
                        if (view is TextView hinted)
                            hinted.Hint = Resources.Text(value);
                        break;
                    case "imeOptions":
                        if (view is TextView ime)
                            ime.ImeOptions = ParseImeAction(value);
                        break;
                    case "checked":
                        if (view is CompoundButton compound)
                            compound.Checked = value == "true";
                        break;
                    case "src":
                        if (view is ImageView image && value.StartsWith("@", StringComparison.Ordinal))
                            image.SetImageResource(ResourceTable.GetIdOfReference(value));
                        break;
                    case "orientation":
                        if (view is LinearLayout linear)
                            linear.Orientation = value == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
                        break;
                }
            }
        }

        private static ImeAction ParseImeAction(string value)
        {
            switch (value.Split('|')[0])
            {
                case "actionSearch":
                    return ImeAction.Search;
                case "actionNext":
                    return ImeAction.Next;
                case "actionGo":
                    return ImeAction.Go;
                case "actionSend":
                    return ImeAction.Send;
                default:
                    // Flags after the first '|' are dropped, and actionNone, actionPrevious or any
                    // unknown value give Done, while Android keeps its own action for each.
                    return ImeAction.Done;
            }
        }

        private static ViewGroup.LayoutParams LayoutParamsFor(XElement element, ViewGroup parent)
        {
            var width = Size((string)element.Attribute(A + "layout_width"));
            var height = Size((string)element.Attribute(A + "layout_height"));
            var layoutParams = parent == null ? new ViewGroup.MarginLayoutParams(width, height) : parent.GenerateLayoutParams(width, height);
            if (layoutParams is ViewGroup.MarginLayoutParams margins)
            {
                var all = (string)element.Attribute(A + "layout_margin");
                // Start and end margins stand in for left and right whatever the layout direction,
                // unlike Android, which resolves them by direction.
                margins.SetMargins(
                    Size((string)element.Attribute(A + "layout_marginLeft") ?? (string)element.Attribute(A + "layout_marginStart") ?? all, 0),
                    Size((string)element.Attribute(A + "layout_marginTop") ?? all, 0),
                    Size((string)element.Attribute(A + "layout_marginRight") ?? (string)element.Attribute(A + "layout_marginEnd") ?? all, 0),
                    Size((string)element.Attribute(A + "layout_marginBottom") ?? all, 0));
            }
            var weight = (string)element.Attribute(A + "layout_weight");
            if (weight != null && layoutParams is LinearLayout.LayoutParams linear)
                linear.Weight = float.Parse(weight, CultureInfo.InvariantCulture);
            return layoutParams;
        }

        private static int Size(string text, int missing = ViewGroup.LayoutParams.WrapContent)
        {
            if (text == null)
                return missing;
            switch (text)
            {
                case "match_parent":
                case "fill_parent":
                    return ViewGroup.LayoutParams.MatchParent;
                case "wrap_content":
                    return ViewGroup.LayoutParams.WrapContent;
            }
            // A dimension reference gives the default here instead of the resource's value as on
            // Android.
            if (text.StartsWith("@", StringComparison.Ordinal))
                return missing;
            var number = new string(text.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            var value = float.Parse(number, CultureInfo.InvariantCulture);
            // Every unit other than px is scaled by density as dp, so sp ignores the font scale
            // and pt, in and mm are not converted as Android converts them.
            return (int)(text.EndsWith("px", StringComparison.Ordinal) ? value : value * Device.Density);
        }

        private static View Construct(Type type, Context context, IAttributeSet attributes)
        {
            var withAttributes = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            try
            {
                if (withAttributes != null)
                    return (View)withAttributes.Invoke(new object[] { context, attributes });
                // This stub falls back to a Context-only constructor, whereas Android's inflater
                // needs the (Context, AttributeSet) constructor.
                return (View)Activator.CreateInstance(type, context);
            }
            catch (TargetInvocationException e)
            {
                throw new InvalidOperationException($"Error inflating class {type.FullName}: {e.InnerException?.Message}", e.InnerException);
            }
        }

        /// <summary>
        /// A plain tag is a stand-in view of Android.Widget or Android.Views; a dotted tag is a
        /// type's full name, matched without regard to case, so Java package names
        /// (android.support.v7.widget.RecyclerView) find the stand-in's types too.
        /// </summary>
        private static Type ResolveViewType(string tag)
        {
            lock (ViewTypes)
            {
                if (ViewTypes.TryGetValue(tag, out var cached))
                    return cached;
                Type type;
                if (tag.Contains('.'))
                    type = FindType(tag);
                else
                    type = typeof(View).Assembly.GetType("Android.Widget." + tag) ?? typeof(View).Assembly.GetType("Android.Views." + tag);
                if (type == null || !typeof(View).IsAssignableFrom(type))
                    throw new InvalidOperationException("Binary XML file: Error inflating class " + tag);
                ViewTypes[tag] = type;
                return type;
            }
        }

        private static Type FindType(string fullName)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = assembly.GetType(fullName, false);
                if (type != null)
                    return type;
            }
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = assembly.GetType(fullName, false, true);
                if (type != null)
                    return type;
            }
            return null;
        }

        private class AttributeSet : IAttributeSet
        {
            private readonly XElement _element;

            public AttributeSet(XElement element)
            {
                _element = element;
            }

            public string GetAttributeValue(string namespaceUri, string name)
            {
                return (string)_element.Attribute(XNamespace.Get(namespaceUri ?? string.Empty) + name);
            }
        }
    }
}
