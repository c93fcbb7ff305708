// Stand-in for Xamarin.Forms.Xaml (Extensions.LoadFromXaml, XamlCompilationAttribute, XamlFilePathAttribute,
// XamlResourceIdAttribute, XamlParseException): plain attributes; the loading is done by XamlLoader.
using System;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        // Builds the element tree of the XAML embedded for callingType (see XamlResourceIdAttribute) on view.
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            XamlLoader.Load(view, callingType);
            return view;
        }

        // Builds the element tree of the given XAML text on view.
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
        {
            XamlLoader.Load(view, xaml);
            return view;
        }
    }

    [Flags]
    public enum XamlCompilationOptions { Skip = 1 << 0, Compile = 1 << 1 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) => XamlCompilationOptions = xamlCompilationOptions;
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute([CallerFilePath] string filePath = "") => FilePath = filePath;
        public string FilePath { get; }
    }

    // Emitted by the XAML step for each embedded .xaml: its resource name, its path in the project and its x:Class
    // (null when that class is not in the build).
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class XamlResourceIdAttribute : Attribute
    {
        public XamlResourceIdAttribute(string resourceId, string path, Type type)
        {
            ResourceId = resourceId;
            Path = path;
            Type = type;
        }
        public string ResourceId { get; set; }
        public string Path { get; set; }
        public Type Type { get; set; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message, Exception innerException = null) : base(message, innerException) { }
    }
}
