namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings
{
    using Valrolor.Common;

    /// <summary>
    /// Signal conditioning base model.
    /// </summary>
    public abstract class SignalConditioning : NotifyPropertyChangedItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SignalConditioning" /> class.
        /// </summary>
        /// <param name="type">Signal conditioning type.</param>
        /// <param name="uniqueId">Unique Id.</param>
        protected SignalConditioning(SignalConditioningType type, string uniqueId)
        {
            // Type and UniqueId are fixed at construction. Their setters are private.
            this.Type = type;
            this.UniqueId = uniqueId;
        }

        /// <summary>
        /// Gets a value indicating whether this node is actually effective and used in controller logic.
        /// </summary>
        public bool IsEffective 
        {
            get
            {
                return this._isEffective;
            }
            protected set
            {
                // A change notification is raised only on a real change, so repeated re-evaluation
                // with the same result stays silent.
                if (value != _isEffective)
                {
                    this._isEffective = value;
                    this.OnPropertyChanged<SignalConditioning>(x => x.IsEffective);
                }
            }
        }

        /// <summary>
        /// The type of this <see cref="SignalConditioning" />.
        /// </summary>
        public SignalConditioningType Type { get; private set; }

        /// <summary>
        /// Gets the unique id of this signal conditioning.
        /// This Id is unique in the same context of the signal conditioning.
        /// </summary>
        public string UniqueId { get; private set; }


        //#############################################################################################
        //############################################################### private member(s)
        bool _isEffective;
    }
}
