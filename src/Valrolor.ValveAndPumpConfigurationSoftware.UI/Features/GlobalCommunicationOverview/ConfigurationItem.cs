/*
 * Holds, per field bus interface, which transmission types are selected, stored as one
 * semicolon-separated string of full type names in ApplicationSettings. Every read parses the
 * stored string again and every write replaces it, so an instance keeps no list of its own.
 * CANopen interfaces default to the boot-up transmission; any other interface defaults to an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Valrolor.Common;
using Valrolor.FieldBusCommunication;
using Valrolor.FieldBusCommunication.FieldBusInterfaces;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.GlobalCommunicationOverview
{
    public class ConfigurationItem : IIdentifiable
    {
        public ConfigurationItem(IFieldBusInterface fieldBusInterface)
        {
            UniqueId = fieldBusInterface.UniqueId;
            DefaultTypeNames = "";
            if (fieldBusInterface is CanOpenInterface)
            {
                // The default uses the same format that the setter writes: full type names joined
                // with semicolons.
                DefaultTypeNames = string.Join(";", new[]
                {
                    typeof(FieldBusCommunication.CanOpen.NetworkManagementBootUpTransmission).FullName
                });
            }
        }

        public List<Type> ConfiguredTransmissionTypes
        {
            get
            {
                // RemoveEmptyEntries turns an empty string into an empty list and skips stray
                // separators, so "A;;B" yields two names. Names are looked up only in the assembly
                // that defines FieldBusGateway, and names not found there are dropped.
                return ApplicationSettings.Get<ConfigurationItem, string>(this, DefaultTypeNames, "ConfiguredTransmissionTypes")
                    .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => typeof(FieldBusGateway).Assembly.GetType(x))
                    .Where(x => x != null)
                    .ToList();
            }
            set
            {
                // The whole list is written each time, so callers read, edit and assign the full
                // list.
                ApplicationSettings.Set<ConfigurationItem, string>(this, string.Join(";", value.Select(x => x.FullName)), null, "ConfiguredTransmissionTypes");
            }
        }
        public string UniqueId { get; }
        private string DefaultTypeNames { get; }
    }
}
