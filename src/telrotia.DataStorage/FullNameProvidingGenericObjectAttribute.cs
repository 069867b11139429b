using System;

namespace telrotia.DataStorage
{
    /// <summary>
    /// Allows a generic object class declaration to provide its full name which isn't in some cases eg. when class naming is obfuscated.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class FullNameProvidingGenericObjectAttribute : Attribute
    {
        #region public properties

        /// <summary>
        /// Gets or sets the full name.
        /// </summary>
        public string FullName { get; set; }

        #endregion
    }
}
