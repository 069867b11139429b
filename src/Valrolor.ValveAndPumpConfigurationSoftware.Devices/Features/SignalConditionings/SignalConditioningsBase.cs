using Valrolor.Common;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings
{
    /// <summary>This class defines the base implementation of a list of signal conditioning object</summary>
    public abstract class SignalConditioningsBase : NotifyPropertyChangedItem
    {
        #region fields

        /// <summary>
        /// The collection is created lazily, on first access to Items.
        /// </summary>
        private IDataCollection<SignalConditioning> _items = null;

        #endregion fields

        #region methods

        /// <summary>Methode to insert <see cref="SignalConditioning"/> object sorted by <see cref="SignalConditioningType"/></summary>
        /// <param name="signalConditioning">Signal conditioning object to add</param>
        protected void Add(SignalConditioning signalConditioning)
        {
            // Get insert index
            var index = 0;
            // The scan runs from the end to the first item of lower type, so the new item goes in
            // after every item of equal type. With types [1,3,3] and a new 3, it lands at index 3.
            // If nothing is lower, it goes at 0.
            for (var i = Items.Count - 1; i >= 0; i--)
            {
                if (signalConditioning.Type > Items.ElementAt(i).Type)
                {
                    index = i + 1;
                    break;
                }
            }

            Items.Insert(index, signalConditioning);
        }

        /// <summary>Method to remove <see cref="SignalConditioning"/> object</summary>
        /// <param name="signalConditioning">Signal conditioning object to remove</param>
        protected void Remove(SignalConditioning signalConditioning)
        {
            Items.Remove(signalConditioning);
        }

        #endregion methods

        #region properties

        /// <summary>Gets the list of signal conditioning objects</summary>
        public IDataCollection<SignalConditioning> Items
        {
            get
            {
                // The collection is created once and the same collection is kept for every later
                // access.
                return _items ?? (_items = CollectionFactory.Create<SignalConditioning>());
            }
        }

        #endregion properties
    }
}
