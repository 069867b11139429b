/*
 * Defines three status enums, for read outcomes, write outcomes and general operation outcomes, as
 * protobuf-generated code. Each member's OriginalName attribute holds its protobuf wire name,
 * which protobuf reflection and JSON formatting use. In every enum the success value is zero.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated {

  #region Enums
  /// <summary>
  /// Status of of read attempt.
  /// </summary>
  public enum ReadResultStatus {
    /// <summary>
    /// Zero is the protobuf default, so a message whose status field is unset reads back as ReadOk.
    /// </summary>
    [pbr::OriginalName("READ_OK")] ReadOk = 0,
    [pbr::OriginalName("PARAMETER_NOT_READABLE")] ParameterNotReadable = 1,
    [pbr::OriginalName("READ_ABORT_CODE_RECEIVED")] ReadAbortCodeReceived = 2,
  }

  /// <summary>
  /// Operation result status.
  /// </summary>
  public enum ResultStatus {
    /// <summary>
    /// Also zero, so an unset status field reads back as Ok.
    /// </summary>
    [pbr::OriginalName("OK")] Ok = 0,
    [pbr::OriginalName("NO_DEVICE_SELECTED")] NoDeviceSelected = 1,
    [pbr::OriginalName("SECURITY_ERROR")] SecurityError = 2,
    [pbr::OriginalName("INVALID_PARAMETER")] InvalidParameter = 3,
    [pbr::OriginalName("GENERAL_ERROR")] GeneralError = 4,
  }

  /// <summary>
  /// Status of of write attempt.
  /// </summary>
  public enum WriteResultStatus {
    /// <summary>
    /// Also zero, so an unset status field reads back as WriteOk.
    /// </summary>
    [pbr::OriginalName("WRITE_OK")] WriteOk = 0,
    [pbr::OriginalName("PARAMETER_NOT_WRITABLE")] ParameterNotWritable = 1,
    [pbr::OriginalName("INVALID_VALUE_STRING")] InvalidValueString = 2,
    [pbr::OriginalName("WRITE_ABORT_CODE_RECEIVED")] WriteAbortCodeReceived = 3,
  }

  #endregion

}

#endregion Designer generated code
