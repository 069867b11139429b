/*
 * Shows an integer parameter's value as a reference to another parameter of the same device,
 * written as that target's internal name with an optional leading "&". ConvertToString resolves
 * the stored number to a parameter through DeviceParameter.CalcReferencedParameter. ParseString
 * looks a name up in the device's parameter list and turns it back into a number with
 * CalcReferenceValue. Both go through the DeviceShell of the bound parameter.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    using Valrolor.Common;
    using System;

    public class ReferenceValueNotation : ValueNotation
    {
        public ReferenceValueNotation(IntegerDeviceParameter deviceParameter) : base(deviceParameter)
        {
        }

        public override string ConvertToString(object value, bool withDecoration = true, IFormatProvider formatProvider = null, bool ignoreHasNoData = false)
        {
            if (value == null)
            {
                return null;
            }

            if ((this.DeviceParameter?.HasNoData ?? false) && !ignoreHasNoData)
            {
                return "No Data";
            }

            if (this.DeviceParameter is IntegerDeviceParameter && (IsInteger(value) || value is decimal))
            {
                var integerDeviceParameter = this.DeviceParameter as IntegerDeviceParameter;

                if (integerDeviceParameter.IsSignedDataType)
                {
                    try
                    {
                        // The number is parsed from its ToString text. A value whose text is not a
                        // plain integer, such as 5.0m printing "5.0", makes Parse throw, and the
                        // catch below handles it.
                        var parameter = DeviceParameter.CalcReferencedParameter(long.Parse(value.ToString()), this.DeviceParameter.DeviceShell);
                        // If no parameter matches, only the decoration is returned: "&" with
                        // decoration, "" without.
                        return (withDecoration ? "&" : "") + (parameter != null ? parameter.InternalName : "");
                    }
                    catch
                    {
                        return withDecoration ? "&" : "";
                    }
                }
                else
                {
                    // The unsigned path uses ulong so values above long.MaxValue still resolve. A
                    // negative value fails to parse here and falls to the catch.
                    try
                    {
                        var parameter = DeviceParameter.CalcReferencedParameter(ulong.Parse(value.ToString()), this.DeviceParameter.DeviceShell);
                        return (withDecoration ? "&" : "") + (parameter != null ? parameter.InternalName : "");
                    }
                    catch
                    {
                        return withDecoration ? "&" : "";
                    }
                }
            }

            return null;
        }
        
        public override object ParseString(string stringValue)
        {
            if (stringValue == null)
            {
                throw new ArgumentNullException();
            }

            if (this.DeviceParameter is IntegerDeviceParameter)
            {
                // Every "&" is removed, not only a leading one. Input that is blank after that
                // means no reference and yields 0m; for example, "&" alone gives 0m.
                var x = stringValue.Replace("&", ""); 
                if (x.Trim() == string.Empty)
                {
                    return 0m;
                }

                // The name is looked up as typed, without trimming.
                var parameter = this.DeviceParameter.DeviceShell.DeviceParameterList.Find(x);
                if (parameter == null)
                {
                    throw new LocalizedException(new LocalizedString(() => Properties.Resources.ValueNotation_InvalidReferenceValueErrorMessage));
                }

                else
                {
                    // The result is boxed as decimal, the same type RawValueNotation returns for
                    // integer parameters.
                    return (decimal)DeviceParameter.CalcReferenceValue(parameter);
                }   
            }
            return null;
        }

        public override IValueNotation Clone(DeviceParameter deviceParameter)
        {
            // A parameter that is not an IntegerDeviceParameter becomes null through "as", which
            // the base constructor rejects with ArgumentException.
            return new ReferenceValueNotation(deviceParameter as IntegerDeviceParameter);
        }
    }
}
