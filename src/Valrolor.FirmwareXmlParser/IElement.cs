namespace Valrolor.FirmwareXmlParser
{
  /// <summary>
  /// This interface should be implemented by all classes that represent
  /// one particular element (parameter, command, variable etc.) in
  /// the firmware XML file.
  /// </summary>
  public interface IElement
  {
    /// <summary>
    /// Gets the name of the element
    /// (this should be the field that the element uses to identify itself,
    /// should be unique among all elements, and should remain constant).
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets the value of the firmwareXML index counter
    /// </summary>
    int FirmwareXmlIndex { get; }
  }
}
