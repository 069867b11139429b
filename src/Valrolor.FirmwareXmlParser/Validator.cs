namespace Valrolor.FirmwareXmlParser
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Xml.Linq;

  /// <summary>
  /// Static class containing methods for validation of firmware xml files.
  /// </summary>
  public static class Validator
  {
    /// <summary>
    /// Checks the given <paramref name="firmwareXmlFileStream"/> for multiple 'Basic' elements in any
    /// 'Object' element (such occurrences are seen as invalid).
    /// </summary>
    /// <param name="firmwareXmlFileStream"> The file to check. </param>
    /// <param name="invalidObjects"> Returns all invalid 'Object' elements. </param>
    /// <returns>
    ///   <c>true</c>, if invalid elements are found in the file; otherwise <c>false</c>.
    /// </returns>
    /// <exception cref="ArgumentNullException">Thrown, if <paramref name="firmwareXmlFileStream"/> is <c>null</c>.</exception>
    public static bool ContainsInvalidObjectElements(Stream firmwareXmlFileStream, out IList<XElement> invalidObjects)
    {
      if (firmwareXmlFileStream == null)
      {
        throw new ArgumentNullException("firmwareXmlFileStream");
      }

      // An Object counts as invalid if it does not have exactly one Basic descendant, or if its
      // Basic has earlier sibling elements, meaning Basic is not the first child. Loading the
      // document reads the stream to its end, so each check needs a stream that is new or rewound.
      invalidObjects = XDocument.Load(firmwareXmlFileStream).Descendants("Objects").Descendants("Object")
        .Where(c => (c.Descendants("Basic").Count() != 1) ||
          (c.Descendants("Basic").Count(x => x.ElementsBeforeSelf().Any()) > 0)).ToList();
      return invalidObjects.Count > 0;
    }

    /// <summary>
    /// Checks the given <paramref name="firmwareXmlFileStream"/> for duplicate basic elements (each basic element should be unique).
    /// </summary>
    /// <param name="firmwareXmlFileStream"> The file to check. </param>
    /// <param name="duplicates"> Returns a collection of all duplicates. </param>
    /// <returns>
    ///   <c>true</c>, if duplicates are found in the file; otherwise <c>false</c>.
    /// </returns>
    public static bool ContainsDuplicateBasicElements(Stream firmwareXmlFileStream, out IList<string> duplicates)
    {
      if (firmwareXmlFileStream == null)
      {
        throw new ArgumentNullException("firmwareXmlFileStream");
      }

      // Each name that appears more than once is reported once, whatever its count. Basic elements
      // without 'val' are ignored.
      duplicates = XDocument.Load(firmwareXmlFileStream).Descendants("Objects").Descendants("Object")
        .Descendants("Basic").Where(c => c.Attribute("val") != null).Select(c => c.Attribute("val").Value)
        .GroupBy(x => x).SelectMany(x => x.Skip(1)).Distinct().ToList();

      return duplicates.Count > 0;
    }

    /// <summary>
    /// Checks the given <paramref name="firmwareXmlFileStream"/> for undefined field bus elements
    /// (i. e. field bus elements that reference a basic element with a non-existing value).
    /// </summary>
    /// <param name="firmwareXmlFileStream"> The file to check. </param>
    /// <param name="undefineds"> Returns a collection of all undefineds. </param>
    /// <returns>
    ///   <c>true</c>, if undefined field bus elements are found in the file; otherwise <c>false</c>.
    /// </returns>
    /// <exception cref="ArgumentNullException">Thrown, if <paramref name="firmwareXmlFileStream"/> is <c>null</c>.</exception>
    public static bool ContainsUndefinedFieldBusElements(Stream firmwareXmlFileStream, out IList<string> undefineds)
    {
      if (firmwareXmlFileStream == null)
      {
        throw new ArgumentNullException("firmwareXmlFileStream");
      }

      // The lookup uses the grandparent of each referencing element. For a fieldbus tag directly
      // under Object, that is the Objects container, so its 'ref' is checked against every Basic
      // 'val' in that container. Elements without 'ref' and Basic elements themselves are never
      // reported.
      undefineds = XDocument.Load(firmwareXmlFileStream).Descendants("Objects").Descendants("Object").Descendants()
        .Where(c => c.Name.LocalName != "Basic").Where(c => c.Attribute("ref") != null)
        .Where(c => (c.Parent != null) && (c.Parent.Parent != null))
        .Where(c => c.Parent.Parent.Descendants("Object").Descendants("Basic")
        .Count(x => (x.Attribute("val") != null) && (x.Attribute("val").Value == c.Attribute("ref").Value)) == 0)
        .Select(c => c.Attribute("ref").Value).Distinct().ToList();
      return undefineds.Count > 0;
    }
  }
}
