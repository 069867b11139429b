namespace Valrolor.FirmwareXmlParser
{
  /// <summary>
  /// Data types of parameters and variables
  /// </summary>
  public enum SingleElementType
  {
    /// <summary>
    /// Integer data type
    /// </summary>
    Integer,

    /// <summary>
    /// Real (float) data type
    /// </summary>
    Real,

    /// <summary>
    /// String data type
    /// </summary>
    String
  }
}
