using System;

namespace telrotia.DataStorage {
  /// <summary>
  /// Allows an IGenericObject to define its full name via this custom attribute.
  /// If not provided, the full name of the type will be used, which might not be supported by all implementing assembles.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class FullNameProvidingGenericObjectAttribute : Attribute {
    /// <summary>
    /// Full name compatible with all implementing assemblies.  
    /// </summary>
    public string FullName { get; set; }
  }
}
