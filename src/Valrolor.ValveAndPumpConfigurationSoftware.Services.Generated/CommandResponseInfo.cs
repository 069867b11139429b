#pragma warning disable 0414, 1591, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated {
    /// <summary>
    /// The debugger shows the JSON text produced by ToString, and nq drops the surrounding quotes.
    /// </summary>
    [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
    public sealed class CommandResponseInfo : pb::IMessage<CommandResponseInfo>
        , pb::IBufferMessage
    {
      /// <summary>
      /// One shared parser whose factory makes an empty instance for each parse; the factory holds
      /// no state, so the static instance can be reused for every message.
      /// </summary>
      private static readonly pb::MessageParser<CommandResponseInfo> _parser = new pb::MessageParser<CommandResponseInfo>(() => new CommandResponseInfo());
      /// <summary>
      /// Stays null until a field with an unrecognized tag is parsed or merged in; every use below
      /// either checks for null first or passes it to static UnknownFieldSet helpers.
      /// </summary>
      private pb::UnknownFieldSet _unknownFields;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public static pb::MessageParser<CommandResponseInfo> Parser { get { return _parser; } }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public static pbr::MessageDescriptor Descriptor {
        // Index 6 selects this message from the message types of RemoteControlReflection's file
        // descriptor; the index must match this message's position in that descriptor, or
        // reflection and JSON formatting would describe a different message.
        get { return global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.RemoteControlReflection.Descriptor.MessageTypes[6]; }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      pbr::MessageDescriptor pb::IMessage.Descriptor {
        // The interface form hands back the same static descriptor, so code that only holds an
        // IMessage sees the same description as code using the static property.
        get { return Descriptor; }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public CommandResponseInfo() {
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public CommandResponseInfo(CommandResponseInfo other) : this() {
        // The switch has no None branch, so a source with no payload leaves the new instance at
        // its default of no payload.
        switch (other.ResponseCase) {
          case ResponseOneofCase.UnknownCommandResponse:
            UnknownCommandResponse = other.UnknownCommandResponse.Clone();
            break;
          case ResponseOneofCase.HelpCommandResponse:
            HelpCommandResponse = other.HelpCommandResponse.Clone();
            break;
          case ResponseOneofCase.ReadParameterCommandResponse:
            ReadParameterCommandResponse = other.ReadParameterCommandResponse.Clone();
            break;
          case ResponseOneofCase.WriteParameterCommandResponse:
            WriteParameterCommandResponse = other.WriteParameterCommandResponse.Clone();
            break;
          case ResponseOneofCase.BootLoaderCommandResponse:
            BootLoaderCommandResponse = other.BootLoaderCommandResponse.Clone();
            break;
          case ResponseOneofCase.NetworkManagementCommandResponse:
            NetworkManagementCommandResponse = other.NetworkManagementCommandResponse.Clone();
            break;
          case ResponseOneofCase.ImportCommandResponse:
            ImportCommandResponse = other.ImportCommandResponse.Clone();
            break;
          case ResponseOneofCase.ExportCommandResponse:
            ExportCommandResponse = other.ExportCommandResponse.Clone();
            break;
        }

        // Unknown fields are cloned too, so fields with unrecognized tags read into the source are
        // also written out by the copy.
        _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public CommandResponseInfo Clone() {
        // Goes through the copy constructor, so the result is a deep copy of the active payload
        // and the unknown fields.
        return new CommandResponseInfo(this);
      }

      /// <summary>Field number for the "UnknownCommandResponse" field.</summary>
      public const int UnknownCommandResponseFieldNumber = 1;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.UnknownCommandResponse UnknownCommandResponse {
        // The getter returns the payload only when the case matches and null otherwise, so at most
        // one of the eight getters is non-null at any time.
        get { return responseCase_ == ResponseOneofCase.UnknownCommandResponse ? (global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.UnknownCommandResponse) response_ : null; }
        // Stores the value and sets the case in one step; assigning null here sets the case to
        // None and drops whatever payload was active, even one of another kind.
        set { response_ = value; responseCase_ = value == null ? ResponseOneofCase.None : ResponseOneofCase.UnknownCommandResponse; }
      }

      /// <summary>Field number for the "HelpCommandResponse" field.</summary>
      public const int HelpCommandResponseFieldNumber = 2;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.HelpCommandResponse HelpCommandResponse {
        // Same pattern as the first property for field 2; assigning null here also clears a
        // payload of any other kind, for example an active ImportCommandResponse.
        get { return responseCase_ == ResponseOneofCase.HelpCommandResponse ? (global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.HelpCommandResponse) response_ : null; }
        set { response_ = value; responseCase_ = value == null ? ResponseOneofCase.None : ResponseOneofCase.HelpCommandResponse; }
      }

      /// <summary>Field number for the "ReadParameterCommandResponse" field.</summary>
      public const int ReadParameterCommandResponseFieldNumber = 3;
      /// <summary>
      /// Field 3 of the slot; its wire tag is 3 * 8 + 2 = 26, the value matched in
      /// InternalMergeFrom.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ReadParameterCommandResponse ReadParameterCommandResponse {
        // Reading this while another kind is active returns null rather than throwing, so callers
        // should check ResponseCase or test for null.
        get { return responseCase_ == ResponseOneofCase.ReadParameterCommandResponse ? (global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ReadParameterCommandResponse) response_ : null; }
        set { response_ = value; responseCase_ = value == null ? ResponseOneofCase.None : ResponseOneofCase.ReadParameterCommandResponse; }
      }

      /// <summary>Field number for the "WriteParameterCommandResponse" field.</summary>
      public const int WriteParameterCommandResponseFieldNumber = 4;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.WriteParameterCommandResponse WriteParameterCommandResponse {
        // Field 4; setting a non-null value here replaces a ReadParameterCommandResponse or any
        // other active kind.
        get { return responseCase_ == ResponseOneofCase.WriteParameterCommandResponse ? (global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.WriteParameterCommandResponse) response_ : null; }
        set { response_ = value; responseCase_ = value == null ? ResponseOneofCase.None : ResponseOneofCase.WriteParameterCommandResponse; }
      }

      /// <summary>Field number for the "BootLoaderCommandResponse" field.</summary>
      public const int BootLoaderCommandResponseFieldNumber = 5;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.BootLoaderCommandResponse BootLoaderCommandResponse {
        // Field 5, wire tag 42.
        get { return responseCase_ == ResponseOneofCase.BootLoaderCommandResponse ? (global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.BootLoaderCommandResponse) response_ : null; }
        set { response_ = value; responseCase_ = value == null ? ResponseOneofCase.None : ResponseOneofCase.BootLoaderCommandResponse; }
      }

      /// <summary>Field number for the "NetworkManagementCommandResponse" field.</summary>
      public const int NetworkManagementCommandResponseFieldNumber = 6;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.NetworkManagementCommandResponse NetworkManagementCommandResponse {
        // Field 6, wire tag 50.
        get { return responseCase_ == ResponseOneofCase.NetworkManagementCommandResponse ? (global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.NetworkManagementCommandResponse) response_ : null; }
        set { response_ = value; responseCase_ = value == null ? ResponseOneofCase.None : ResponseOneofCase.NetworkManagementCommandResponse; }
      }

      /// <summary>Field number for the "ImportCommandResponse" field.</summary>
      public const int ImportCommandResponseFieldNumber = 7;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ImportCommandResponse ImportCommandResponse {
        // Field 7, wire tag 58.
        get { return responseCase_ == ResponseOneofCase.ImportCommandResponse ? (global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ImportCommandResponse) response_ : null; }
        set { response_ = value; responseCase_ = value == null ? ResponseOneofCase.None : ResponseOneofCase.ImportCommandResponse; }
      }

      /// <summary>Field number for the "ExportCommandResponse" field.</summary>
      public const int ExportCommandResponseFieldNumber = 8;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ExportCommandResponse ExportCommandResponse {
        // Field 8, wire tag 66, the highest tag this message recognizes.
        get { return responseCase_ == ResponseOneofCase.ExportCommandResponse ? (global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ExportCommandResponse) response_ : null; }
        set { response_ = value; responseCase_ = value == null ? ResponseOneofCase.None : ResponseOneofCase.ExportCommandResponse; }
      }

      /// <summary>
      /// The one active payload, typed as object; it means something only together with
      /// responseCase_, and the setters and ClearResponse always change the two together.
      /// </summary>
      private object response_;
      /// <summary>Enum of possible cases for the "Response" oneof.</summary>
      public enum ResponseOneofCase {
        /// <summary>
        /// Zero means no payload and is the state of a newly built instance.
        /// </summary>
        None = 0,
        UnknownCommandResponse = 1,
        HelpCommandResponse = 2,
        ReadParameterCommandResponse = 3,
        WriteParameterCommandResponse = 4,
        BootLoaderCommandResponse = 5,
        NetworkManagementCommandResponse = 6,
        ImportCommandResponse = 7,
        ExportCommandResponse = 8,
      }
      /// <summary>
      /// Starts as None because it is the enum's zero value.
      /// </summary>
      private ResponseOneofCase responseCase_;
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public ResponseOneofCase ResponseCase {
        get { return responseCase_; }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public void ClearResponse() {
        // The case and the payload are reset together, so no getter returns a stale payload
        // afterwards.
        responseCase_ = ResponseOneofCase.None;
        response_ = null;
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public override bool Equals(object other) {
        // The as-cast yields null for any other type, and the typed overload then returns false.
        return Equals(other as CommandResponseInfo);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public bool Equals(CommandResponseInfo other) {
        if (ReferenceEquals(other, null)) {
          return false;
        }
        if (ReferenceEquals(other, this)) {
          return true;
        }
        // Each getter is non-null only for its own active case, so two messages holding different
        // kinds fail at the first getter where one side is non-null; matching payloads are
        // compared with their own Equals.
        if (!object.Equals(UnknownCommandResponse, other.UnknownCommandResponse)) return false;
        if (!object.Equals(HelpCommandResponse, other.HelpCommandResponse)) return false;
        if (!object.Equals(ReadParameterCommandResponse, other.ReadParameterCommandResponse)) return false;
        if (!object.Equals(WriteParameterCommandResponse, other.WriteParameterCommandResponse)) return false;
        if (!object.Equals(BootLoaderCommandResponse, other.BootLoaderCommandResponse)) return false;
        if (!object.Equals(NetworkManagementCommandResponse, other.NetworkManagementCommandResponse)) return false;
        if (!object.Equals(ImportCommandResponse, other.ImportCommandResponse)) return false;
        if (!object.Equals(ExportCommandResponse, other.ExportCommandResponse)) return false;
        // The case is compared explicitly as well, after all eight payload comparisons.
        if (ResponseCase != other.ResponseCase) return false;
        // Static object.Equals treats two null unknown-field sets as equal and a null set against
        // a non-null one as unequal.
        return Equals(_unknownFields, other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public override int GetHashCode() {
        // The hash starts at 1, XORs in the active payload's hash and then the case number. For
        // example, a ReadParameterCommandResponse payload with hash h gives 1 ^ h ^ 3 before the
        // unknown fields are added.
        int hash = 1;
        if (responseCase_ == ResponseOneofCase.UnknownCommandResponse) hash ^= UnknownCommandResponse.GetHashCode();
        if (responseCase_ == ResponseOneofCase.HelpCommandResponse) hash ^= HelpCommandResponse.GetHashCode();
        if (responseCase_ == ResponseOneofCase.ReadParameterCommandResponse) hash ^= ReadParameterCommandResponse.GetHashCode();
        if (responseCase_ == ResponseOneofCase.WriteParameterCommandResponse) hash ^= WriteParameterCommandResponse.GetHashCode();
        if (responseCase_ == ResponseOneofCase.BootLoaderCommandResponse) hash ^= BootLoaderCommandResponse.GetHashCode();
        if (responseCase_ == ResponseOneofCase.NetworkManagementCommandResponse) hash ^= NetworkManagementCommandResponse.GetHashCode();
        if (responseCase_ == ResponseOneofCase.ImportCommandResponse) hash ^= ImportCommandResponse.GetHashCode();
        if (responseCase_ == ResponseOneofCase.ExportCommandResponse) hash ^= ExportCommandResponse.GetHashCode();
        // Mixing in the case number keeps an empty message (case 0) apart from messages that hold
        // a payload.
        hash ^= (int) responseCase_;
        // Unknown fields change the hash only when present, which matches Equals treating them as
        // part of the message.
        if (_unknownFields != null) {
          hash ^= _unknownFields.GetHashCode();
        }
        return hash;
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public override string ToString() {
        // Uses the library's diagnostic JSON form, which the DebuggerDisplay attribute also shows.
        return pb::JsonFormatter.ToDiagnosticString(this);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public void WriteTo(pb::CodedOutputStream output) {
        // The output stream calls back into InternalWriteTo below, so all field writing happens
        // there.
        output.WriteRawMessage(this);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
        // Each block writes one tag byte, field number * 8 + wire type 2 for length-delimited data
        // (field 1 gives 10, field 8 gives 66), then the payload's length and bytes. Only the
        // block for the active case matches, so at most one payload is written.
        if (responseCase_ == ResponseOneofCase.UnknownCommandResponse) {
          output.WriteRawTag(10);
          output.WriteMessage(UnknownCommandResponse);
        }
        if (responseCase_ == ResponseOneofCase.HelpCommandResponse) {
          output.WriteRawTag(18);
          output.WriteMessage(HelpCommandResponse);
        }
        if (responseCase_ == ResponseOneofCase.ReadParameterCommandResponse) {
          output.WriteRawTag(26);
          output.WriteMessage(ReadParameterCommandResponse);
        }
        if (responseCase_ == ResponseOneofCase.WriteParameterCommandResponse) {
          output.WriteRawTag(34);
          output.WriteMessage(WriteParameterCommandResponse);
        }
        if (responseCase_ == ResponseOneofCase.BootLoaderCommandResponse) {
          output.WriteRawTag(42);
          output.WriteMessage(BootLoaderCommandResponse);
        }
        if (responseCase_ == ResponseOneofCase.NetworkManagementCommandResponse) {
          output.WriteRawTag(50);
          output.WriteMessage(NetworkManagementCommandResponse);
        }
        if (responseCase_ == ResponseOneofCase.ImportCommandResponse) {
          output.WriteRawTag(58);
          output.WriteMessage(ImportCommandResponse);
        }
        if (responseCase_ == ResponseOneofCase.ExportCommandResponse) {
          output.WriteRawTag(66);
          output.WriteMessage(ExportCommandResponse);
        }
        // Fields with unrecognized tags are written after the known field, so data read into this
        // message is not lost when it is written out again.
        if (_unknownFields != null) {
          _unknownFields.WriteTo(ref output);
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public int CalculateSize() {
        // Must match InternalWriteTo byte for byte, because length prefixes are built from this
        // count. The 1 counts the single tag byte, since every tag here is below 128 and fits in
        // one varint byte; ComputeMessageSize covers the length prefix plus the payload.
        int size = 0;
        if (responseCase_ == ResponseOneofCase.UnknownCommandResponse) {
          size += 1 + pb::CodedOutputStream.ComputeMessageSize(UnknownCommandResponse);
        }
        if (responseCase_ == ResponseOneofCase.HelpCommandResponse) {
          size += 1 + pb::CodedOutputStream.ComputeMessageSize(HelpCommandResponse);
        }
        if (responseCase_ == ResponseOneofCase.ReadParameterCommandResponse) {
          size += 1 + pb::CodedOutputStream.ComputeMessageSize(ReadParameterCommandResponse);
        }
        if (responseCase_ == ResponseOneofCase.WriteParameterCommandResponse) {
          size += 1 + pb::CodedOutputStream.ComputeMessageSize(WriteParameterCommandResponse);
        }
        if (responseCase_ == ResponseOneofCase.BootLoaderCommandResponse) {
          size += 1 + pb::CodedOutputStream.ComputeMessageSize(BootLoaderCommandResponse);
        }
        if (responseCase_ == ResponseOneofCase.NetworkManagementCommandResponse) {
          size += 1 + pb::CodedOutputStream.ComputeMessageSize(NetworkManagementCommandResponse);
        }
        if (responseCase_ == ResponseOneofCase.ImportCommandResponse) {
          size += 1 + pb::CodedOutputStream.ComputeMessageSize(ImportCommandResponse);
        }
        if (responseCase_ == ResponseOneofCase.ExportCommandResponse) {
          size += 1 + pb::CodedOutputStream.ComputeMessageSize(ExportCommandResponse);
        }
        // An empty or null unknown-field set adds nothing.
        if (_unknownFields != null) {
          size += _unknownFields.CalculateSize();
        }
        return size;
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public void MergeFrom(CommandResponseInfo other) {
        // Merging from null is a no-op rather than an error.
        if (other == null) {
          return;
        }
        // If this message already holds the same kind, the other payload is merged into it in
        // place. If it holds a different kind, the getter returns null, so a new empty instance is
        // assigned, which switches the case and discards the old payload. For example, Help merged
        // with Import leaves only Import. A source with case None changes only the unknown fields.
        switch (other.ResponseCase) {
          case ResponseOneofCase.UnknownCommandResponse:
            if (UnknownCommandResponse == null) {
              UnknownCommandResponse = new global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.UnknownCommandResponse();
            }
            // The merge copies values out of the source, so afterwards this message does not share
            // the source's sub-message.
            UnknownCommandResponse.MergeFrom(other.UnknownCommandResponse);
            break;
          case ResponseOneofCase.HelpCommandResponse:
            if (HelpCommandResponse == null) {
              HelpCommandResponse = new global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.HelpCommandResponse();
            }
            HelpCommandResponse.MergeFrom(other.HelpCommandResponse);
            break;
          case ResponseOneofCase.ReadParameterCommandResponse:
            if (ReadParameterCommandResponse == null) {
              ReadParameterCommandResponse = new global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ReadParameterCommandResponse();
            }
            ReadParameterCommandResponse.MergeFrom(other.ReadParameterCommandResponse);
            break;
          case ResponseOneofCase.WriteParameterCommandResponse:
            if (WriteParameterCommandResponse == null) {
              WriteParameterCommandResponse = new global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.WriteParameterCommandResponse();
            }
            WriteParameterCommandResponse.MergeFrom(other.WriteParameterCommandResponse);
            break;
          case ResponseOneofCase.BootLoaderCommandResponse:
            if (BootLoaderCommandResponse == null) {
              BootLoaderCommandResponse = new global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.BootLoaderCommandResponse();
            }
            BootLoaderCommandResponse.MergeFrom(other.BootLoaderCommandResponse);
            break;
          case ResponseOneofCase.NetworkManagementCommandResponse:
            if (NetworkManagementCommandResponse == null) {
              NetworkManagementCommandResponse = new global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.NetworkManagementCommandResponse();
            }
            NetworkManagementCommandResponse.MergeFrom(other.NetworkManagementCommandResponse);
            break;
          case ResponseOneofCase.ImportCommandResponse:
            if (ImportCommandResponse == null) {
              ImportCommandResponse = new global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ImportCommandResponse();
            }
            ImportCommandResponse.MergeFrom(other.ImportCommandResponse);
            break;
          case ResponseOneofCase.ExportCommandResponse:
            if (ExportCommandResponse == null) {
              ExportCommandResponse = new global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ExportCommandResponse();
            }
            ExportCommandResponse.MergeFrom(other.ExportCommandResponse);
            break;
        }

        // Unknown fields from both messages are combined, with the other message's fields added to
        // this one's.
        _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      public void MergeFrom(pb::CodedInputStream input) {
        // Fields read from the stream are merged into the current content instead of replacing the
        // whole message; the stream calls back into InternalMergeFrom.
        input.ReadRawMessage(this);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
      void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
        uint tag;
        // The loop ends when ReadTag returns 0, meaning the input or the current length limit has
        // been reached.
        while ((tag = input.ReadTag()) != 0) {
        // The low three bits of a tag hold the wire type, and 4 marks the end of a group;
        // returning here hands that tag back to the caller that opened the group.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
            default:
              // Any tag not listed below, including a known field number sent with an unexpected
              // wire type, is kept in the unknown fields so it is written out again.
              _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
              break;
            // Tag 10 is field 1, length-delimited. A new builder is used each time; if this
            // message already holds the same kind, its content is copied in first, so repeated
            // occurrences of the field merge.
            case 10: {
              global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.UnknownCommandResponse subBuilder = new global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.UnknownCommandResponse();
              if (responseCase_ == ResponseOneofCase.UnknownCommandResponse) {
                subBuilder.MergeFrom(UnknownCommandResponse);
              }
              // Reads the length-prefixed body into the builder; the assignment after it sets the
              // case, so a later tag of another kind replaces this payload.
              input.ReadMessage(subBuilder);
              UnknownCommandResponse = subBuilder;
              break;
            }
            // Tag 18 (field 2) follows the same copy-then-read pattern, so two HelpCommandResponse
            // entries in one stream end up merged into one.
            case 18: {
              global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.HelpCommandResponse subBuilder = new global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.HelpCommandResponse();
              if (responseCase_ == ResponseOneofCase.HelpCommandResponse) {
                subBuilder.MergeFrom(HelpCommandResponse);
              }
              input.ReadMessage(subBuilder);
              HelpCommandResponse = subBuilder;
              break;
            }
            // Tag 26 (field 3). If the input holds tag 26 and then tag 34, the message ends up
            // holding only the WriteParameterCommandResponse.
            case 26: {
              global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ReadParameterCommandResponse subBuilder = new global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ReadParameterCommandResponse();
              if (responseCase_ == ResponseOneofCase.ReadParameterCommandResponse) {
                subBuilder.MergeFrom(ReadParameterCommandResponse);
              }
              input.ReadMessage(subBuilder);
              ReadParameterCommandResponse = subBuilder;
              break;
            }
            // Tag 34 (field 4); the existing payload is read but never changed, because the new
            // builder is assigned in its place.
            case 34: {
              global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.WriteParameterCommandResponse subBuilder = new global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.WriteParameterCommandResponse();
              if (responseCase_ == ResponseOneofCase.WriteParameterCommandResponse) {
                subBuilder.MergeFrom(WriteParameterCommandResponse);
              }
              input.ReadMessage(subBuilder);
              WriteParameterCommandResponse = subBuilder;
              break;
            }
            // Tag 42 (field 5), same pattern.
            case 42: {
              global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.BootLoaderCommandResponse subBuilder = new global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.BootLoaderCommandResponse();
              if (responseCase_ == ResponseOneofCase.BootLoaderCommandResponse) {
                subBuilder.MergeFrom(BootLoaderCommandResponse);
              }
              input.ReadMessage(subBuilder);
              BootLoaderCommandResponse = subBuilder;
              break;
            }
            // Tag 50 (field 6), same pattern.
            case 50: {
              global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.NetworkManagementCommandResponse subBuilder = new global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.NetworkManagementCommandResponse();
              if (responseCase_ == ResponseOneofCase.NetworkManagementCommandResponse) {
                subBuilder.MergeFrom(NetworkManagementCommandResponse);
              }
              input.ReadMessage(subBuilder);
              NetworkManagementCommandResponse = subBuilder;
              break;
            }
            // Tag 58 (field 7), same pattern.
            case 58: {
              global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ImportCommandResponse subBuilder = new global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ImportCommandResponse();
              if (responseCase_ == ResponseOneofCase.ImportCommandResponse) {
                subBuilder.MergeFrom(ImportCommandResponse);
              }
              input.ReadMessage(subBuilder);
              ImportCommandResponse = subBuilder;
              break;
            }
            // Tag 66 (field 8), the last recognized tag; anything higher goes to the unknown
            // fields.
            case 66: {
              global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ExportCommandResponse subBuilder = new global::Valrolor.ValveAndPumpConfigurationSoftware.Services.Generated.ExportCommandResponse();
              if (responseCase_ == ResponseOneofCase.ExportCommandResponse) {
                subBuilder.MergeFrom(ExportCommandResponse);
              }
              input.ReadMessage(subBuilder);
              ExportCommandResponse = subBuilder;
              break;
            }
          }
        }
      }

    }
}
#endregion
