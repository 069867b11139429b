#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated {

  /// <summary>Holder for reflection information generated from Protos/RemoteControl.proto</summary>
  public static class RemoteControlReflection {

    #region Descriptor
    /// <summary>File descriptor for Protos/RemoteControl.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Reading this getter is the usual trigger for the static constructor below, because the
      // runtime runs a type's initializer before any of its static members is first used. Callers
      // therefore never see the field unset. The runtime also runs that initializer only once,
      // even when threads race on first access. If the constructor throws, for example on
      // malformed Base64 or on a type list that does not fit the descriptor, every later access
      // raises TypeInitializationException for the rest of the process, not just the first one.
      get { return descriptor; }
    }
    /// <summary>
    /// Written exactly once, by the static constructor, and never reassigned afterwards. The same
    /// FileDescriptor instance is therefore shared by every enum and message type registered below,
    /// and by anything else that reads Descriptor.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs the two steps in a fixed order: first decode the embedded bytes, then build the
    /// descriptor from them. The build needs the decoded bytes as its first argument. It also needs
    /// the dependency descriptor and each message's Parser, so touching those here can start the
    /// static initialization of EmptyReflection and of the message types before this constructor
    /// finishes.
    /// </summary>
    static RemoteControlReflection() {
      // The chunks are joined into one Base64 text before decoding, so where the literal is split
      // has no effect; only the joined string must be valid Base64, or Convert.FromBase64String
      // throws FormatException. The resulting bytes are the serialized schema description that
      // FileDescriptor.FromGeneratedCode expects as its first argument. They must be kept exactly
      // in step with the type lists that follow.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChpQcm90b3MvUmVtb3RlQ29udHJvbC5wcm90bxobZ29vZ2xlL3Byb3RvYnVm",
            "L2VtcHR5LnByb3RvIjoKElJlYWRDb21tYW5kUmVxdWVzdBISCgppZGVudGlm",
            "aWVyGAEgASgJEhAKCHBhc3N3b3JkGAIgASgJIq4BChNSZWFkQ29tbWFuZFJl",
            "c3BvbnNlEh0KBnN0YXR1cxgBIAEoDjINLlJlc3VsdFN0YXR1cxImCgtyZWFk",
            "X3N0YXR1cxgCIAEoDjIRLlJlYWRSZXN1bHRTdGF0dXMSEgoKaWRlbnRpZmll",
            "chgDIAEoCRIeCgV2YWx1ZRgEIAEoCzIPLlBhcmFtZXRlclZhbHVlEhwKFGFi",
            "b3J0X2NvZGVfYXNfc3RyaW5nGAUgASgJImUKE1dyaXRlQ29tbWFuZFJlcXVl",
            "c3QSEgoKaWRlbnRpZmllchgBIAEoCRIQCghwYXNzd29yZBgCIAEoCRIoCiB2",
            "YWx1ZXNfYXNfY29tbWFfc2VwZXJhdGVkX3N0cmluZxgDIAEoCSKRAQoUV3Jp",
            "dGVDb21tYW5kUmVzcG9uc2USHQoGc3RhdHVzGAEgASgOMg0uUmVzdWx0U3Rh",
            "dHVzEigKDHdyaXRlX3N0YXR1cxgCIAEoDjISLldyaXRlUmVzdWx0U3RhdHVz",
            "EhIKCmlkZW50aWZpZXIYAyABKAkSHAoUYWJvcnRfY29kZV9hc19zdHJpbmcY",
            "BCABKAkiRwoiRW5naW5lZXJpbmdJbnRlcmZhY2VDb21tYW5kUmVxdWVzdBIP",
            "CgdtZXNzYWdlGAEgASgJEhAKCHBhc3N3b3JkGAIgASgJIncKI0VuZ2luZWVy",
            "aW5nSW50ZXJmYWNlQ29tbWFuZFJlc3BvbnNlEh0KBnN0YXR1cxgBIAEoDjIN",
            "LlJlc3VsdFN0YXR1cxIxChNjb21tYW5kUmVzcG9uZEluZm9zGAIgAygLMhQu",
            "Q29tbWFuZFJlc3BvbnNlSW5mbyKjBAoTQ29tbWFuZFJlc3BvbnNlSW5mbxI5",
            "ChZVbmtub3duQ29tbWFuZFJlc3BvbnNlGAEgASgLMhcuVW5rbm93bkNvbW1h",
            "bmRSZXNwb25zZUgAEjMKE0hlbHBDb21tYW5kUmVzcG9uc2UYAiABKAsyFC5I",
            "ZWxwQ29tbWFuZFJlc3BvbnNlSAASRQocUmVhZFBhcmFtZXRlckNvbW1hbmRS",
            "ZXNwb25zZRgDIAEoCzIdLlJlYWRQYXJhbWV0ZXJDb21tYW5kUmVzcG9uc2VI",
            "ABJHCh1Xcml0ZVBhcmFtZXRlckNvbW1hbmRSZXNwb25zZRgEIAEoCzIeLldy",
            "aXRlUGFyYW1ldGVyQ29tbWFuZFJlc3BvbnNlSAASPwoZQm9vdExvYWRlckNv",
            "bW1hbmRSZXNwb25zZRgFIAEoCzIaLkJvb3RMb2FkZXJDb21tYW5kUmVzcG9u",
            "c2VIABJNCiBOZXR3b3JrTWFuYWdlbWVudENvbW1hbmRSZXNwb25zZRgGIAEo",
            "CzIhLk5ldHdvcmtNYW5hZ2VtZW50Q29tbWFuZFJlc3BvbnNlSAASNwoVSW1w",
            "b3J0Q29tbWFuZFJlc3BvbnNlGAcgASgLMhYuSW1wb3J0Q29tbWFuZFJlc3Bv",
            "bnNlSAASNwoVRXhwb3J0Q29tbWFuZFJlc3BvbnNlGAggASgLMhYuRXhwb3J0",
            "Q29tbWFuZFJlc3BvbnNlSABCCgoIcmVzcG9uc2UiNQoTQXJyYXlQYXJhbWV0",
            "ZXJWYWx1ZRIeCgVhcnJheRgBIAMoCzIPLlBhcmFtZXRlclZhbHVlIs8BCg5Q",
            "YXJhbWV0ZXJWYWx1ZRIVCgtkb3VibGVWYWx1ZRgBIAEoAUgAEhUKC3NpbnQz",
            "MlZhbHVlGAIgASgRSAASFQoLdWludDMyVmFsdWUYAyABKA1IABIVCgtzaW50",
            "NjRWYWx1ZRgEIAEoEkgAEhUKC3VpbnQ2NFZhbHVlGAUgASgESAASFQoLc3Ry",
            "aW5nVmFsdWUYBiABKAlIABIqCgphcnJheVZhbHVlGAcgASgLMhQuQXJyYXlQ",
            "YXJhbWV0ZXJWYWx1ZUgAQgcKBXZhbHVlIi4KFlVua25vd25Db21tYW5kUmVz",
            "cG9uc2USFAoMZXJyb3JNZXNzYWdlGAEgASgJIioKE0hlbHBDb21tYW5kUmVz",
            "cG9uc2USEwoLaGVscE1lc3NhZ2UYASABKAkikwEKHFJlYWRQYXJhbWV0ZXJD",
            "b21tYW5kUmVzcG9uc2USIQoGc3RhdHVzGAEgASgOMhEuUmVhZFJlc3VsdFN0",
            "YXR1cxISCgppZGVudGlmaWVyGAIgASgJEh4KBXZhbHVlGAMgASgLMg8uUGFy",
            "YW1ldGVyVmFsdWUSHAoUYWJvcnRfY29kZV9hc19zdHJpbmcYBCABKAkidQod",
            "V3JpdGVQYXJhbWV0ZXJDb21tYW5kUmVzcG9uc2USIgoGc3RhdHVzGAEgASgO",
            "MhIuV3JpdGVSZXN1bHRTdGF0dXMSEgoKaWRlbnRpZmllchgCIAEoCRIcChRh",
            "Ym9ydF9jb2RlX2FzX3N0cmluZxgDIAEoCSJiChlCb290TG9hZGVyQ29tbWFu",
            "ZFJlc3BvbnNlEicKBnN0YXR1cxgBIAEoDjIXLkJvb3RMb2FkZXJSZXN1bHRT",
            "dGF0dXMSHAoUYWJvcnRfY29kZV9hc19zdHJpbmcYAiABKAkiUgogTmV0d29y",
            "a01hbmFnZW1lbnRDb21tYW5kUmVzcG9uc2USLgoGc3RhdHVzGAEgASgOMh4u",
            "TmV0d29ya01hbmFnZW1lbnRSZXN1bHRTdGF0dXMiggEKFUltcG9ydENvbW1h",
            "bmRSZXNwb25zZRIjCgZzdGF0dXMYASABKA4yEy5JbXBvcnRSZXN1bHRTdGF0",
            "dXMSFAoMZmlsZV9jb250ZW50GAIgASgJEhkKEWV4Y2VwdGlvbl9tZXNzYWdl",
            "GAMgASgJEhMKC2Vycm9yX2NvdW50GAQgASgNIoIBChVFeHBvcnRDb21tYW5k",
            "UmVzcG9uc2USIwoGc3RhdHVzGAEgASgOMhMuRXhwb3J0UmVzdWx0U3RhdHVz",
            "EhQKDGZpbGVfY29udGVudBgCIAEoCRIZChFleGNlcHRpb25fbWVzc2FnZRgD",
            "IAEoCRITCgtlcnJvcl9jb3VudBgEIAEoDSInChFGaWVsZEJ1c0ludGVyZmFj",
            "ZRISCgppZGVudGlmaWVyGAEgASgJIjAKHEdldEZpZWxkQnVzSW50ZXJmYWNl",
            "c1JlcXVlc3QSEAoIcGFzc3dvcmQYASABKAkicAodR2V0RmllbGRCdXNJbnRl",
            "cmZhY2VzUmVzcG9uc2USHQoGc3RhdHVzGAEgASgOMg0uUmVzdWx0U3RhdHVz",
            "EjAKFGZpZWxkX2J1c19pbnRlcmZhY2VzGAIgAygLMhIuRmllbGRCdXNJbnRl",
            "cmZhY2UiWQoWQ2FuT3BlbkludGVyZmFjZVN0YXR1cxIqChFjYW5fb3Blbl9i",
            "aXRfcmF0ZRgBIAEoDjIPLkNhbk9wZW5CaXRyYXRlEhMKC2hhc19jb250cm9s",
            "GAIgASgIImYKIUdldEZpZWxkQnVzSW50ZXJmYWNlU3RhdHVzUmVxdWVzdBIv",
            "ChNmaWVsZF9idXNfaW50ZXJmYWNlGAEgASgLMhIuRmllbGRCdXNJbnRlcmZh",
            "Y2USEAoIcGFzc3dvcmQYAiABKAkinAEKIkdldEZpZWxkQnVzSW50ZXJmYWNl",
            "U3RhdHVzUmVzcG9uc2USHQoGc3RhdHVzGAEgASgOMg0uUmVzdWx0U3RhdHVz",
            "EjkKFkNhbk9wZW5JbnRlcmZhY2VTdGF0dXMYByABKAsyFy5DYW5PcGVuSW50",
            "ZXJmYWNlU3RhdHVzSABCHAoaZmllbGRfYnVzX2ludGVyZmFjZV9zdGF0dXMi",
            "iQEKIVNldENhbk9wZW5JbnRlcmZhY2VCaXRyYXRlUmVxdWVzdBIvChNmaWVs",
            "ZF9idXNfaW50ZXJmYWNlGAEgASgLMhIuRmllbGRCdXNJbnRlcmZhY2USIQoI",
            "Yml0X3JhdGUYAiABKA4yDy5DYW5PcGVuQml0cmF0ZRIQCghwYXNzd29yZBgD",
            "IAEoCSJmCiJTZXRDYW5PcGVuSW50ZXJmYWNlQml0cmF0ZVJlc3BvbnNlEh0K",
            "BnN0YXR1cxgBIAEoDjINLlJlc3VsdFN0YXR1cxIhCghiaXRfcmF0ZRgCIAEo",
            "DjIPLkNhbk9wZW5CaXRyYXRlIhwKBkRldmljZRISCgppZGVudGlmaWVyGAEg",
            "ASgJIlYKEUdldERldmljZXNSZXF1ZXN0Ei8KE2ZpZWxkX2J1c19pbnRlcmZh",
            "Y2UYASABKAsyEi5GaWVsZEJ1c0ludGVyZmFjZRIQCghwYXNzd29yZBgCIAEo",
            "CSJNChJHZXREZXZpY2VzUmVzcG9uc2USHQoGc3RhdHVzGAEgASgOMg0uUmVz",
            "dWx0U3RhdHVzEhgKB2RldmljZXMYAiADKAsyBy5EZXZpY2UiQAoTU2VsZWN0",
            "RGV2aWNlUmVxdWVzdBIXCgZkZXZpY2UYASABKAsyBy5EZXZpY2USEAoIcGFz",
            "c3dvcmQYAiABKAkiNQoUU2VsZWN0RGV2aWNlUmVzcG9uc2USHQoGc3RhdHVz",
            "GAEgASgOMg0uUmVzdWx0U3RhdHVzKmwKDFJlc3VsdFN0YXR1cxIGCgJPSxAA",
            "EhYKEk5PX0RFVklDRV9TRUxFQ1RFRBABEhIKDlNFQ1VSSVRZX0VSUk9SEAIS",
            "FQoRSU5WQUxJRF9QQVJBTUVURVIQAxIRCg1HRU5FUkFMX0VSUk9SEAQqWQoQ",
            "UmVhZFJlc3VsdFN0YXR1cxILCgdSRUFEX09LEAASGgoWUEFSQU1FVEVSX05P",
            "VF9SRUFEQUJMRRABEhwKGFJFQURfQUJPUlRfQ09ERV9SRUNFSVZFRBACKnYK",
            "EVdyaXRlUmVzdWx0U3RhdHVzEgwKCFdSSVRFX09LEAASGgoWUEFSQU1FVEVS",
            "X05PVF9XUklUQUJMRRABEhgKFElOVkFMSURfVkFMVUVfU1RSSU5HEAISHQoZ",
            "V1JJVEVfQUJPUlRfQ09ERV9SRUNFSVZFRBADKqkBChZCb290TG9hZGVyUmVz",
            "dWx0U3RhdHVzEhIKDkJPT1RfTE9BREVSX09LEAASKgomTk9UX0VYRUNVVEFC",
            "TEVfSU5fQ1VSUkVOVF9BQ0NFU1NfTEVWRUwQARIqCiZOT1RfRVhFQ1VUQUJM",
            "RV9JTl9DVVJSRU5UX0RFVklDRV9TVEFURRACEiMKH0JPT1RfTE9BREVSX0FC",
            "T1JUX0NPREVfUkVDRUlWRUQQAypZCh1OZXR3b3JrTWFuYWdlbWVudFJlc3Vs",
            "dFN0YXR1cxIZChVORVRXT1JLX01BTkFHRU1FTlRfT0sQABIdChlORVRXT1JL",
            "X01BTkFHRU1FTlRfRkFJTEVEEAEqNQoSSW1wb3J0UmVzdWx0U3RhdHVzEg0K",
            "CUlNUE9SVF9PSxAAEhAKDElOVkFMSURfRklMRRABKjYKEkV4cG9ydFJlc3Vs",
            "dFN0YXR1cxINCglFWFBPUlRfT0sQABIRCg1FWFBPUlRfRkFJTEVEEAEq2wEK",
            "DkNhbk9wZW5CaXRyYXRlEgsKB1VOS05PV04QABIVChFCSVRfUkFURV8xMF9L",
            "X0JJVBABEhUKEUJJVF9SQVRFXzIwX0tfQklUEAISFQoRQklUX1JBVEVfNTBf",
            "S19CSVQQAxIWChJCSVRfUkFURV8xMjVfS19CSVQQBBIWChJCSVRfUkFURV8y",
            "NTBfS19CSVQQBRIWChJCSVRfUkFURV81MDBfS19CSVQQBhIWChJCSVRfUkFU",
            "RV84MDBfS19CSVQQBxIXChNCSVRfUkFURV8xMDAwX0tfQklUEAgywgUKDVJl",
            "bW90ZUNvbnRyb2wSNgoEUGluZxIWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eRoW",
            "Lmdvb2dsZS5wcm90b2J1Zi5FbXB0eRI4CgtSZWFkQ29tbWFuZBITLlJlYWRD",
            "b21tYW5kUmVxdWVzdBoULlJlYWRDb21tYW5kUmVzcG9uc2USOwoMV3JpdGVD",
            "b21tYW5kEhQuV3JpdGVDb21tYW5kUmVxdWVzdBoVLldyaXRlQ29tbWFuZFJl",
            "c3BvbnNlEmgKG0VuZ2luZWVyaW5nSW50ZXJmYWNlQ29tbWFuZBIjLkVuZ2lu",
            "ZWVyaW5nSW50ZXJmYWNlQ29tbWFuZFJlcXVlc3QaJC5FbmdpbmVlcmluZ0lu",
            "dGVyZmFjZUNvbW1hbmRSZXNwb25zZRJWChVHZXRGaWVsZEJ1c0ludGVyZmFj",
            "ZXMSHS5HZXRGaWVsZEJ1c0ludGVyZmFjZXNSZXF1ZXN0Gh4uR2V0RmllbGRC",
            "dXNJbnRlcmZhY2VzUmVzcG9uc2USZQoaR2V0RmllbGRCdXNJbnRlcmZhY2VT",
            "dGF0dXMSIi5HZXRGaWVsZEJ1c0ludGVyZmFjZVN0YXR1c1JlcXVlc3QaIy5H",
            "ZXRGaWVsZEJ1c0ludGVyZmFjZVN0YXR1c1Jlc3BvbnNlEmUKGlNldENhbk9w",
            "ZW5JbnRlcmZhY2VCaXRyYXRlEiIuU2V0Q2FuT3BlbkludGVyZmFjZUJpdHJh",
            "dGVSZXF1ZXN0GiMuU2V0Q2FuT3BlbkludGVyZmFjZUJpdHJhdGVSZXNwb25z",
            "ZRI1CgpHZXREZXZpY2VzEhIuR2V0RGV2aWNlc1JlcXVlc3QaEy5HZXREZXZp",
            "Y2VzUmVzcG9uc2USOwoMU2VsZWN0RGV2aWNlEhQuU2VsZWN0RGV2aWNlUmVx",
            "dWVzdBoVLlNlbGVjdERldmljZVJlc3BvbnNlQjyqAjlNb29nLlZhbHZlQW5k",
            "UHVtcENvbmZpZ3VyYXRpb25Tb2Z0d2FyZS5TZXJ2aWNlcy5HZW5lcmF0ZWRi",
            "BnByb3RvMw=="));
      // FromGeneratedCode parses the bytes and pairs each schema declaration with the CLR type
      // listed for it by position. Dependencies come first; here there is one, the Empty
      // descriptor. Then come the eight top-level enums, null for extensions, and the thirty
      // top-level messages. Each message entry gives its type, its Parser, its property names in
      // field order, its oneof names, and null for nested enums, extensions and nested types.
      // Reordering or dropping one entry binds a descriptor to the wrong type or property. For
      // example, the fifth name of ParameterValue, Uint64Value, is bound to its fifth field, and
      // its only oneof is named Value.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.EmptyReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ResultStatus), typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ReadResultStatus), typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.WriteResultStatus), typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.BootLoaderResultStatus), typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.NetworkManagementResultStatus), typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ImportResultStatus), typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ExportResultStatus), typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.CanOpenBitrate), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ReadCommandRequest), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ReadCommandRequest.Parser, new[]{ "Identifier", "Password" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ReadCommandResponse), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ReadCommandResponse.Parser, new[]{ "Status", "ReadStatus", "Identifier", "Value", "AbortCodeAsString" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.WriteCommandRequest), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.WriteCommandRequest.Parser, new[]{ "Identifier", "Password", "ValuesAsCommaSeperatedString" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.WriteCommandResponse), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.WriteCommandResponse.Parser, new[]{ "Status", "WriteStatus", "Identifier", "AbortCodeAsString" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.EngineeringInterfaceCommandRequest), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.EngineeringInterfaceCommandRequest.Parser, new[]{ "Message", "Password" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.EngineeringInterfaceCommandResponse), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.EngineeringInterfaceCommandResponse.Parser, new[]{ "Status", "CommandRespondInfos" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.CommandResponseInfo), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.CommandResponseInfo.Parser, new[]{ "UnknownCommandResponse", "HelpCommandResponse", "ReadParameterCommandResponse", "WriteParameterCommandResponse", "BootLoaderCommandResponse", "NetworkManagementCommandResponse", "ImportCommandResponse", "ExportCommandResponse" }, new[]{ "Response" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ArrayParameterValue), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ArrayParameterValue.Parser, new[]{ "Array" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ParameterValue), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ParameterValue.Parser, new[]{ "DoubleValue", "Sint32Value", "Uint32Value", "Sint64Value", "Uint64Value", "StringValue", "ArrayValue" }, new[]{ "Value" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.UnknownCommandResponse), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.UnknownCommandResponse.Parser, new[]{ "ErrorMessage" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.HelpCommandResponse), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.HelpCommandResponse.Parser, new[]{ "HelpMessage" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ReadParameterCommandResponse), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ReadParameterCommandResponse.Parser, new[]{ "Status", "Identifier", "Value", "AbortCodeAsString" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.WriteParameterCommandResponse), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.WriteParameterCommandResponse.Parser, new[]{ "Status", "Identifier", "AbortCodeAsString" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.BootLoaderCommandResponse), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.BootLoaderCommandResponse.Parser, new[]{ "Status", "AbortCodeAsString" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.NetworkManagementCommandResponse), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.NetworkManagementCommandResponse.Parser, new[]{ "Status" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ImportCommandResponse), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ImportCommandResponse.Parser, new[]{ "Status", "FileContent", "ExceptionMessage", "ErrorCount" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ExportCommandResponse), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ExportCommandResponse.Parser, new[]{ "Status", "FileContent", "ExceptionMessage", "ErrorCount" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.FieldBusInterface), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.FieldBusInterface.Parser, new[]{ "Identifier" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.GetFieldBusInterfacesRequest), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.GetFieldBusInterfacesRequest.Parser, new[]{ "Password" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.GetFieldBusInterfacesResponse), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.GetFieldBusInterfacesResponse.Parser, new[]{ "Status", "FieldBusInterfaces" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.CanOpenInterfaceStatus), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.CanOpenInterfaceStatus.Parser, new[]{ "CanOpenBitRate", "HasControl" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.GetFieldBusInterfaceStatusRequest), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.GetFieldBusInterfaceStatusRequest.Parser, new[]{ "FieldBusInterface", "Password" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.GetFieldBusInterfaceStatusResponse), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.GetFieldBusInterfaceStatusResponse.Parser, new[]{ "Status", "CanOpenInterfaceStatus" }, new[]{ "FieldBusInterfaceStatus" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.SetCanOpenInterfaceBitrateRequest), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.SetCanOpenInterfaceBitrateRequest.Parser, new[]{ "FieldBusInterface", "BitRate", "Password" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.SetCanOpenInterfaceBitrateResponse), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.SetCanOpenInterfaceBitrateResponse.Parser, new[]{ "Status", "BitRate" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.Device), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.Device.Parser, new[]{ "Identifier" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.GetDevicesRequest), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.GetDevicesRequest.Parser, new[]{ "FieldBusInterface", "Password" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.GetDevicesResponse), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.GetDevicesResponse.Parser, new[]{ "Status", "Devices" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.SelectDeviceRequest), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.SelectDeviceRequest.Parser, new[]{ "Device", "Password" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.SelectDeviceResponse), global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.SelectDeviceResponse.Parser, new[]{ "Status" }, null, null, null, null)
          }));
    }
    #endregion
  }
}
#endregion Designer generated code
