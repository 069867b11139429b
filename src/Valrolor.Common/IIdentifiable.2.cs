namespace Valrolor.Common
{
    /// <summary>
    /// This interface is implemented by every type of resource which (or one instance of which) can be identified by an 'unique ID'.
    /// </summary>
    public interface IIdentifiable
        {
            #region Properties
    
            /// <summary>
            /// The 'unique ID'
            /// </summary>
            string UniqueId
            {
                // Get-only in the contract.
                get;
            }

            #endregion

        }
}
