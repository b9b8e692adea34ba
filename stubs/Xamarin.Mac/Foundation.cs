// Stand-in for Xamarin.Mac's Foundation namespace (the Mac host, not to be had here): only the
// types the UI code uses. NSLocale answers from the current .NET culture.
using System;
using System.Globalization;

namespace Foundation
{
    public class NSObject
    {
    }

    /// <summary>Names a class for the Objective-C runtime; nothing reads it here.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class NSNotification : NSObject
    {
    }

    public class NSLocale : NSObject
    {
        public static NSLocale CurrentLocale => new NSLocale();

        /// <summary>The two-letter code of the current UI culture ("en", "de", ...).</summary>
        public string LanguageCode => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
    }
}
