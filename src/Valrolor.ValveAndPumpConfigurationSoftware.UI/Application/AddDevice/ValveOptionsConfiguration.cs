/*
 * Holds a valve options record, an identifier plus log file text, as an IGenericObject whose
 * generic id is its UniqueId.
 */
using telrotia.DataStorage;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.AddDevice
{
    public class ValveOptionsConfiguration : IGenericObject
    {
        /// <summary>
        /// Leaves both properties null until they are set.
        /// </summary>
        public ValveOptionsConfiguration()
        {
        }

        public ValveOptionsConfiguration(string uniqueId, string logFileContent)
        {
            UniqueId = uniqueId;
            LogFileContent = logFileContent;
        }

        public string UniqueId { get; set; }

        public string LogFileContent { get; set; }

        #region IGenericObject Member

        /// <summary>
        /// Explicit implementation, so this id is visible only through the interface; it reads
        /// UniqueId on every call, so a null UniqueId gives a null id.
        /// </summary>
        string IGenericObject.GenericObjectId
        {
            get
            {
                return UniqueId;
            }
        }

        #endregion
    }
}
