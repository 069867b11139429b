namespace Valrolor.FirmwareXmlParser
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text.RegularExpressions;
  using System.Xml.Linq;

  /// <summary>
  /// Represents a single element in firmware XML file (e. g. parameter, variable, command), that has 
  /// (or might have) a CanOpen address.
  /// </summary>
  public class SingleElement : IElement
  {
    /// <summary>
    /// List of all known DataTypes
    /// </summary>
    private static readonly List<string> KnownTypAttributes = new List<string>
                                                                {
                                                                  "s08", "s16", "s32", "u08", "u16", "u32",
                                                                  "f32", "chr", "u64", "digi", "m16", "m16m32", "mal"
                                                                };

    /// <summary>
    /// List of all known mappable DataTypes 
    /// </summary>
    private static readonly List<string> mappableTypAttributes = new List<string>
                                                                 {
                                                                   "m16", "m16m32", "mal"
                                                                 };

    /// <summary>
    /// Builds the element from its basic tag and collects every fieldbus address whose 'ref' equals
    /// this element's name. The fieldbus sequence is enumerated once, so a lazy query is not
    /// re-run.
    /// </summary>
    public SingleElement(XElement basicElement, IEnumerable<XElement> fieldBusElements)
    {
      // Rejects a 'typ' outside KnownTypAttributes here, so the Type switch can only reach its
      // default case if the attribute is changed later through BasicElement.
      if (basicElement == null
          || (basicElement.Attribute("val") == null)
          || (basicElement.Attribute("typ") == null)
          || !KnownTypAttributes.Contains(basicElement.Attribute("typ").Value))
      {
        // The message shows the 'val' value when present, "?" for an element without 'val', and
        // "NULL" for a missing element.
        throw new ArgumentException(string.Format("Invalid basic element {0} (must not be null and contain a 'val' and a 'typ' attribute)",
          (basicElement != null && basicElement.Attribute("val") != null ? basicElement.Attribute("val").Value : (basicElement != null ? "?" : "NULL")
          )), "basicElement");
      }
      
      if (fieldBusElements == null)
      {
        throw new ArgumentNullException("fieldBusElements");
      }

      // BasicElement must be set before the filter below, because Name reads 'val' from it.
      this.BasicElement = basicElement;
      this.AdditionalCanOpenAddresses = new List<CanOpenAddress>();
      this.AdditionalProfibusAddresses = new List<ProfibusAddress>();
      this.AdditionalSercosAddresses = new List<SercosAddress>();

      // The match on 'ref' is exact and case-sensitive, but the fieldbus tag names below are
      // matched ignoring case.
      var matchingFieldBusElements = fieldBusElements.Where(x => (x.Attribute("ref") != null) && (x.Attribute("ref").Value == this.Name)).ToList();
      
      // A CANopen entry without 'idx' or 'fst' is skipped quietly instead of throwing.
      var canOpenElements = matchingFieldBusElements.Where(x => string.Equals(x.Name.LocalName, "CANopen", StringComparison.InvariantCultureIgnoreCase)
          && (x.Attribute("idx") != null) && (x.Attribute("fst") != null)).ToList();
      // Document order decides which address is primary: the first match becomes CanOpenAddress
      // and the rest go to AdditionalCanOpenAddresses. With no match, CanOpenAddress stays null
      // and the list stays empty.
      var firstCanOpenElement = canOpenElements.FirstOrDefault();
      this.CanOpenAddress = firstCanOpenElement != null ? new CanOpenAddress(firstCanOpenElement) : null;
      if (canOpenElements.Count > 1)
      {
        canOpenElements.Skip(1).ToList().ForEach(x => this.AdditionalCanOpenAddresses.Add(new CanOpenAddress(x)));
      }

      // PROFIBUS entries need both 'slt' and 'fst'. The first one found is primary and any later
      // ones are added as additional addresses.
      var profBusElements = matchingFieldBusElements.Where(x => string.Equals(x.Name.LocalName, "PROFIBUS", StringComparison.InvariantCultureIgnoreCase)
          && (x.Attribute("slt") != null) && (x.Attribute("fst") != null)).ToList();
      var firstProfBusElement = profBusElements.FirstOrDefault();
      this.ProfibusAddress = firstProfBusElement != null ? new ProfibusAddress(firstProfBusElement) : null;
      if (profBusElements.Count > 1)
      {
        profBusElements.Skip(1).ToList().ForEach(x => this.AdditionalProfibusAddresses.Add(new ProfibusAddress(x)));
      }

      // SERCOS entries only need 'idn'. The same first-is-primary rule applies.
      var sercosElements = matchingFieldBusElements.Where(x => string.Equals(x.Name.LocalName, "SERCOS", StringComparison.InvariantCultureIgnoreCase)
          && (x.Attribute("idn") != null)).ToList();
      var firstSercosElement = sercosElements.FirstOrDefault();
      this.SercosAddress = firstSercosElement != null ? new SercosAddress(firstSercosElement) : null;
      if (sercosElements.Count > 1)
      {
        sercosElements.Skip(1).ToList().ForEach(x => this.AdditionalSercosAddresses.Add(new SercosAddress(x)));
      }
    }

    /// <summary>
    /// Gets a value indicating whether the extended description should be used
    /// </summary>
    public bool UseExtendedDescription { get; internal set; }

    /// <summary>
    /// Gets the name of the field (this is the 'val' attribute of the basic tag)
    /// </summary>
    public string Name
    {
      get
      {
        return this.BasicElement.Attribute("val").Value;
      }
    }

    /// <summary>
    /// Gets fellxml Index of element 
    /// </summary>
    public int FirmwareXmlIndex { get; internal set; }

    /// <summary>
    /// Parameter Name derived from description
    /// </summary>
    public string ParameterName
    {
      get
      {
        // ParameterName builds on Description, so it also carries the fieldbus description when
        // one is present.
        return TrimDescription(this.Description);
      }
    }

    /// <summary>
    /// Gets the unit of the parameter (this is the 'uni' attribute of the basic tag if it's present; otherwise the empty string)
    /// </summary>
    public string Unit
    {
      get
      {
        var unit = (this.BasicElement.Attribute("uni") != null) ?
          this.BasicElement.Attribute("uni").Value : string.Empty;
        // Only this exact escaped form is replaced; any other spelling of the unit is returned as
        // it is.
        if (unit == "&#xB0;C")
        {
          // kind of a hack: somehow the CS parser sees plain "ASCII" 0xB0 instead 0xC2 followed by 0xB0, although the xml file is in UTF8
          // hence, we convert it manually ...
          unit = "°C";
        }

        return unit;
      }
    }

    /// <summary>
    /// Gets the style of the parameter (this is the 'sty' attribute of the basic tag if it's present; otherwise the empty string)
    /// </summary>
    public string Style
    {
      get
      {
        return (this.BasicElement.Attribute("sty") != null) ?
          this.BasicElement.Attribute("sty").Value : string.Empty;
      }
    }

    /// <summary>
    /// Gets the group of the parameter (this is the 'grp' attribute of the basic tag if it's present; otherwise the empty string)
    /// </summary>
    public string Group
    {
      get
      {
        return (this.BasicElement.Attribute("grp") != null) ?
          this.BasicElement.Attribute("grp").Value : string.Empty;
      }
    }

    /// <summary>
    /// Gets the set of operator levels that are allowed to read the parameter
    /// (this is the 'accrea' attribute of the basic tag if it's present; otherwise the empty string)
    /// </summary>
    public string ReadAccessLevel
    {
      get
      {
        return (this.BasicElement.Attribute("accrea") != null) ?
          this.BasicElement.Attribute("accrea").Value : string.Empty;
      }
    }

    /// <summary>
    /// Gets the set of operator levels that are allowed to write the parameter
    /// (this is the 'accwri' attribute of the basic tag if it's present; otherwise the empty string)
    /// </summary>
    public string WriteAccessLevel
    {
      get
      {
        return (this.BasicElement.Attribute("accwri") != null) ?
          this.BasicElement.Attribute("accwri").Value : string.Empty;
      }
    }

    /// <summary>
    /// Gets the default value of the parameter
    /// (this is the 'def' attribute of the basic tag if it's present; otherwise the empty string)
    /// </summary>
    public string DefaultValue
    {
      get
      {
        return (this.BasicElement.Attribute("def") != null) ?
          this.BasicElement.Attribute("def").Value : string.Empty;
      }
    }

    /// <summary>
    /// Gets or sets the default value of the parameter for extension
    /// (this is the 'dfx' attribute of the basic tag if it's present; otherwise the empty string)
    /// </summary>
    public string DefaultValueExtension
    {
      get
      {
        return (this.BasicElement.Attribute("dfx") != null) ?
          this.BasicElement.Attribute("dfx").Value : string.Empty;
      }

      set
      {
        // Changes the underlying XElement in place, so the change shows up in the loaded document.
        // Passing null removes the 'dfx' attribute, and the getter then returns the empty string.
        this.BasicElement.SetAttributeValue("dfx", value);
      }
    }

    /// <summary>
    /// Gets the minimum value of the parameter (this is the 'min' attribute of the basic tag if it's present; otherwise the empty string)
    /// </summary>
    public string Minimum
    {
      get
      {
        return (this.BasicElement.Attribute("min") != null) ?
          this.BasicElement.Attribute("min").Value : string.Empty;
      }
    }

    /// <summary>
    /// Gets the maximum value of the parameter (this is the 'max' attribute of the basic tag if it's present; otherwise the empty string)
    /// </summary>
    public string Maximum
    {
      get
      {
        return (this.BasicElement.Attribute("max") != null) ?
          this.BasicElement.Attribute("max").Value : string.Empty;
      }
    }

    /// <summary>
    /// Gets the visibility flag of the element (this is the 'flg' attribute of the basic tag)
    /// </summary>
    public string Flag
    {
      get
      {
        return (this.BasicElement.Attribute("flg") != null) ?
          this.BasicElement.Attribute("flg").Value : string.Empty;
      }
    }

    /// <summary>
    /// Gets the description of the field (the string of the 'dsc' attribute is concatenated with the description
    /// of the CANOpen address if that is present and not empty)
    /// </summary>
    public string Description
    {
      get
      {
        var basicDescription = (this.BasicElement.Attribute("dsc") != null) ?
          this.BasicElement.Attribute("dsc").Value : string.Empty;
        // CANopen takes priority: the PROFIBUS description is used only when there is no CANopen
        // address, and SERCOS is never used. For example, dsc "Speed" and CANopen description
        // "Act" give "Speed Act".
        var result = (this.CanOpenAddress != null) ? this.CanOpenAddress.Description :
          (this.ProfibusAddress != null) ? this.ProfibusAddress.Description : string.Empty;
        return !(result == string.Empty) ? basicDescription + " " + result : basicDescription;
      }
    }

    /// <summary>
    /// Gets the formatted string Block (first part of the description) with a splited description.
    /// </summary>
    public string FormatedDescription
    {
      get
      {
        // The first underscore-delimited part of the block is dropped, so a block without an
        // underscore gives an empty prefix. For example, blk "A_MotorData" with extended
        // descriptions turned on gives the prefix "Motor Data > ".
        var block = FormatDescription(RemoveFirstPart(this.Block));
        return ((this.UseExtendedDescription && block != string.Empty) ? block + " > " : string.Empty) + FormatDescription(this.Description);
      }
    }

    /// <summary>
    /// Gets the trimmed string Block (first part of the description) with a trimmed description.
    /// </summary>
    public string TrimmedDescription
    {
      get
      {
        // Same rule as FormatedDescription, except the underscore-joined form uses "_" as
        // separator and does not split at capital letters.
        var block = TrimDescription(RemoveFirstPart(this.Block));
        return ((this.UseExtendedDescription && block != string.Empty) ? block + "_" : string.Empty) + TrimDescription(this.Description);
      }
    }

    /// <summary>
    /// Gets the block of the field (this is the 'blk' attribute of the basic tag)
    /// </summary>
    public string Block
    {
      get
      {
        return (this.BasicElement.Attribute("blk") != null) ?
          this.BasicElement.Attribute("blk").Value : string.Empty;
      }
    }

    /// <summary>
    /// Gets the data type of the field (this is the 'typ' attribute of the basic tag)
    /// </summary>
    public string DataType
    {
      get
      {
        return (this.BasicElement.Attribute("typ") != null) ?
          this.BasicElement.Attribute("typ").Value : string.Empty;
      }
    }

    /// <summary>
    /// Gets the type of the field
    /// </summary>
    public SingleElementType Type
    {
      get
      {
        // Every value in KnownTypAttributes must have a case here. Adding a type to that list
        // without adding it here makes this getter throw.
        switch (this.BasicElement.Attribute("typ").Value)
        {
          case "s08":
          case "u08":
          case "s16":
          case "u16":
          case "m16":
          case "s32":
          case "u32":
          case "u64":
          case "mal":
          case "digi":
          case "m16m32":
            return SingleElementType.Integer;
          case "f32":
            return SingleElementType.Real;
          case "chr":
            return SingleElementType.String;
          default:
            throw new InvalidOperationException(
              string.Format("Unknown 'typ' attribute {0}", this.BasicElement.Attribute("val").Value));
        }
      }
    }

    /// <summary>
    /// Gets the basic XML element of the field
    /// </summary>
    public XElement BasicElement { get; private set; }

    /// <summary>
    /// Gets the CanOpen address of the parameter
    /// </summary>
    public CanOpenAddress CanOpenAddress { get; internal set; }

    /// <summary>
    /// Gets the Profibus address of the parameter
    /// </summary>
    public ProfibusAddress ProfibusAddress { get; internal set; }

    /// <summary>
    /// Gets the SERCOS address of the parameter
    /// </summary>
    public SercosAddress SercosAddress { get; internal set; }

    /// <summary>
    /// Gets additional CanOpen addresses of the parameter
    /// </summary>
    public IList<CanOpenAddress> AdditionalCanOpenAddresses { get; private set; }

    /// <summary>
    /// Gets additional Profibus addresses of the parameter
    /// </summary>
    public IList<ProfibusAddress> AdditionalProfibusAddresses { get; private set; }

    /// <summary>
    /// Gets additional SERCOS addresses of the parameter
    /// </summary>
    public IList<SercosAddress> AdditionalSercosAddresses { get; private set; }

    /// <summary>
    /// Formats the description by adding a space before each capital letter.
    /// </summary>
    /// <param name="description"> The description to format. </param>
    /// <returns>Formatted description.</returns>
    public static string FormatDescription(string description)
    {
      // Splits before each capital letter except the first, so "MaxSpeed" becomes "Max Speed ".
      // The Replace chain then rejoins acronyms that the split pulled apart, one letter per word.
      // Order matters: "R P D O" and "T P D O" have to be rejoined before "P D O", or they would
      // end up as "R PDO" and "T PDO".
      return
        Regex.Split(description, "(?<!^)(?=[A-Z])")
          .Aggregate(string.Empty, (current, word) => current + word + " ")
          .Replace("I N T E G E R", "INTEGER")
          .Replace("U N S I G N E D", "UNSIGNED")
          .Replace("F L O A T", "FLOAT")
          .Replace("S S I", "SSI")
          .Replace("F P G A", "FPGA")
          .Replace("E E P R O M", "EEPROM")
          .Replace("D I V", "DIV")
          .Replace("L V D T", "LVDT")
          .Replace("D S4", "DS4")
          .Replace("D S3", "DS3")
          .Replace("U R L", "URL")
          .Replace("C A N", "CAN")
          .Replace("P R O F I B U S", "Profibus")
          .Replace("R Pdo", "RPdo")
          .Replace("T Pdo", "TPdo")
          .Replace("R P D O", "RPDO")
          .Replace("T P D O", "TPDO")
          .Replace("Cob I D", "CobID")
          .Replace("S D O", "SDO")
          .Replace("P D O", "PDO")
          .Replace("A D C", "ADC")
          .Replace("D A C", "DAC")
          .Replace("D P V", "DPV")
          .Replace("P W M", "PWM")
          .Replace("_", " ")
          .Replace("  ", " ")
          .TrimEnd();
    }

    /// <summary>
    /// Replace _ with space and removes duplicate spaces.
    /// </summary>
    /// <param name="description"> The description to trim. </param>
    /// <returns>Trimmed description.</returns>
    internal static string TrimDescription(string description)
    {
      // Only one pass is made, so three or more spaces in a row are shortened, not reduced to one.
      // For example, "a___b" becomes "a  b".
      return description.Replace("_", " ").Replace("  ", " ").TrimEnd();
    }

    /// <summary>
    /// Removes first part containing "_" from string.
    /// </summary>
    /// <param name="value"> The string to purify. </param>
    /// <returns>Purified description.</returns>
    internal static string RemoveFirstPart(string value)
    {
      // Only the text up to and including the first underscore is removed. For example, "X_Y_Z"
      // gives "Y_Z", and null gives the empty string.
      return value == null || !value.Contains("_") ? string.Empty : value.Substring(value.IndexOf("_", StringComparison.Ordinal) + 1);
    }

    /// <summary>
    /// This method searches and extracts a sequence of common words out of a list of strings
    /// (the words must be separated by spaces). 
    /// </summary>
    /// <param name="values"> A list of strings. </param>
    /// <returns> The common parts of the strings or null, if no common parts at all are found
    /// (or the list contained no values). </returns>
    internal static string ExtractCommonPart(IList<string> values)
    {
      if (values == null || values.Count == 0)
      {
        return null;
      }
      
      // A single value is returned as given, without trimming or splitting into words.
      if (values.Count == 1)
      {
        return values[0];
      }

      // Turns the word lists on their side: valueStrings[j] holds the j-th word of every value
      // that has at least j+1 words.
      var valueStrings = new List<List<string>>();
      foreach (string value in values)
      {
        var valueWords = value.Trim().Split(' ');
        while (valueStrings.Count < valueWords.Length)
        {
          valueStrings.Add(new List<string>());
        }

        for (var j = 0; j < valueWords.Length; j++)
        {
          valueStrings[j].Add(valueWords[j]);
        }
      }

      // now count the positions where all words are identical ...
      var commonWordPositions =
        valueStrings.Where(x => (x.Count == values.Count) && (x.Distinct().Count() == 1)).ToList();
      if (commonWordPositions.Count == 0)
      {
        // no common parts
        return null;
      }

      return commonWordPositions.Aggregate(string.Empty, (current, part) => current + " " + part.First()).Trim();
    }

    /// <summary>
    /// Gets a string representation of the field
    /// </summary>
    /// <returns> The field as string </returns>
    public override string ToString()
    {
      // Describes the element using only its name and CANopen address; other addresses are left
      // out.
      return string.Format(
        "SingleElement (Name: {0}, CanOpenAddress: {1})", 
        this.Name,
        this.CanOpenAddress != null ? this.CanOpenAddress.ToString() : "NULL");
    }

    /// <summary>
    /// Get the Default Value based on the FXML Type
    /// </summary>
    /// <param name="typ">
    ///     FXML Type
    /// </param>
    /// <returns> Default Value according to typ </returns>
    public static string getImpliciteDefaultValue(string typ)
    {
      string Default;
      switch (typ)
      {
        case "u08":
        case "s08":
        case "u16":
        case "s16":
        case "u32":
        case "s32":
        case "u64":
        // 'bcd' is accepted here and in the min/max helpers, but it is not in KnownTypAttributes,
        // so the constructor rejects elements of that type.
        case "bcd":
        case "digi":
          Default = "0";
          break;
        case "m16":
        case "mal":
        case "m16m32":
          Default = "0x00000000";
          break;
        case "f32":
          Default = "0.0";
          break;
        case "chr":
          Default = string.Empty;
          break;
        default:
          // Unknown types give a marker text instead of an exception, so callers have to check for
          // it.
          Default = "Wrong default data type!";
          break;  
      }

      return Default;
    }

    /// <summary>
    ///     Calculates the minimum value of an incoming FXML type
    /// </summary>
    /// <param name="typ">
    ///     FXML Type
    /// </param>
    /// <returns> Minimum Value according to typ </returns>
    public static string getMinValue(string typ)
    {
      string minValue;
      switch (typ)
      {
        case "digi":
          minValue = "0";
          break;
        case "u08":
          minValue = "0";
          break;
        case "bcd":
          minValue = "0";
          break;
        case "s08":
          minValue = "-128";
          break;
        case "u16":
          minValue = "0";
          break;
        case "s16":
          minValue = "-32768";
          break;
        case "u32":
          minValue = "0";
          break;
        case "m16":
        case "mal":
        case "m16m32":
          minValue = "0x00000000";
          break;
        case "s32":
          minValue = "-2147483648";
          break;
        case "u64":
          minValue = "0";
          break;
        case "f32":
          // Given with six significant digits, so it is rounded and not the exact float limit.
          minValue = "-3.40282E+38";
          break;
        case "chr":
          minValue = string.Empty;
          break;
        default:
          minValue = "Wrong default data type!";
          break;
      }

      return minValue;
    }
    
    /// <summary>
    /// Calculates the maximum value of an incoming FXML type
    /// </summary>
    /// <param name="typ"> 
    /// The FXML type as string; eg. u16
    /// </param>
    /// <returns> Maximum Value according to typ
    /// </returns>
    public static string getMaxValue(string typ)
    {
      string maxValue;
      switch (typ)
      {
        case "digi":
          maxValue = "1";
          break;
        case "u08":
          maxValue = "255";
          break;
        case "bcd":
          maxValue = "99";
          break;
        case "s08":
          maxValue = "127";
          break;
        case "u16":
          maxValue = "65535";
          break;
        case "s16":
          maxValue = "32767";
          break;
        case "u32":
          maxValue = "4294967295";
          break;
        case "m16":
        case "mal":
        case "m16m32":
          maxValue = "0xffffffff";
          break;
        case "s32":
          maxValue = "2147483647";
          break;
        case "u64":
          // This value ends with a space, unlike the other limits.
          maxValue = "18446744073709551615 ";
          break;
        case "f32":
          maxValue = "3.40282E+38";
          break;
        case "chr":
          maxValue = string.Empty;
          break;
        default:
          maxValue = "Wrong default data type!";
          break;
      }

      return maxValue;
    }
    
    /// <summary>
    ///     Whether the data type is mappable
    /// </summary>
    public bool IsMappable
    {
      get
      {
        // Compares without regard to case, unlike the constructor's type check, which is
        // case-sensitive.
        return this.BasicElement.Attribute("typ") != null
        && mappableTypAttributes.Select(x => x.ToLowerInvariant()).Contains(this.BasicElement.Attribute("typ").Value.ToLowerInvariant());
      }
    }
  }
}
