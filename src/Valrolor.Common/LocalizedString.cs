using System;
using System.Globalization;
using Valrolor.Common.Properties;

namespace Valrolor.Common
{
    /// <summary>
    /// Defines a type that can be considered as a localized string.
    /// </summary>
    public struct LocalizedString
    {
        /// <summary>
        /// Defines a function that, when called, will return a string.
        /// </summary>
        private Func<string>? StringFunction { get; }

        private Func<CultureInfo, string>? CultureInfoStringFunction { get; }

        private object[]? Arguments { get; }

        public static LocalizedString Yes = new LocalizedString(() =>
        {
            return Resources.Yes;
        });

        public static LocalizedString No = new LocalizedString(() =>
        {
            return Resources.No;
        });

        public static LocalizedString Ok = new LocalizedString(() =>
        {
            return Resources.Ok;
        });

        public static LocalizedString Cancel = new LocalizedString(() =>
        {
            return Resources.Cancel;
        });

        public static LocalizedString Back = new LocalizedString(() =>
        {
            return Resources.Back;
        });

        public static LocalizedString Next = new LocalizedString(() =>
        {
            return Resources.Next;
        });

        /// <summary>
        /// Initializes a new instance of the LocalizedString structure with the specified string function.
        /// </summary>
        /// <param name="stringFunction">The string function to use.</param>
        public LocalizedString(Func<string> stringFunction, params object[] args)
            : this()
        {
            StringFunction = stringFunction;
            Arguments = args;
        }

        /// <summary>
        /// Initializes a new instance of the LocalizedString structure with the specified string function.
        /// </summary>
        /// <param name="stringFunction">The string function to use.</param>
        public LocalizedString(Func<CultureInfo, string> stringFunction, params object[] args)
            : this()
        {
            CultureInfoStringFunction = stringFunction;
            Arguments = args;
        }

        /// <summary>
        /// Returns the value of the string represented by this localized string by calling the string function using the current culture info.
        /// </summary>
        /// <returns>The localized string.</returns>
        public override string ToString()
        {
            return ToString((CultureInfo?)null);
        }

        /// <summary>
        /// Returns the value of the string represented by this localized string by calling the string function using the specified culture info.
        /// </summary>
        /// <param name="cultureInfo">The culture info to use.</param>
        /// <returns>The localized string.</returns>
        public string ToString(CultureInfo? cultureInfo)
        {
            try
            {
                if (CultureInfoStringFunction != null)
                {
                    return string.Format(CultureInfoStringFunction(cultureInfo!), Arguments);
                }
                else if (StringFunction != null)
                {
                    return string.Format(StringFunction(), Arguments);
                }
                else
                {
                    return string.Format("", Arguments);
                }
            }
            catch
            {
                //If we fail to format the string for whatever reason, try to return it raw
                try
                {
                    if (CultureInfoStringFunction != null)
                    {
                        return CultureInfoStringFunction(cultureInfo!);
                    }
                    else if (StringFunction != null)
                    {
                        return StringFunction();
                    }
                    else
                    {
                        return "";
                    }
                }
                catch
                {
                    return "";
                }
            }
        }
    }
}
