/*
 * Creates an instance of T in a new application domain and hands back a proxy to it through Item;
 * Dispose unloads that domain.
 */
namespace Valrolor.Common
{
    public class IsolatedExecutionContext<T> : IDisposable where T: MarshalByRefObject
    {
        public IsolatedExecutionContext()
        {
            // The GUID suffix gives each domain its own name, and the new domain copies the
            // current domain's setup.
            this.Domain = AppDomain.CreateDomain("Isolated:" + Guid.NewGuid().ToString(), null, AppDomain.CurrentDomain.SetupInformation);
            Type type = typeof(T);
            this.Item = (T) this.Domain.CreateInstanceAndUnwrap(type.Assembly.FullName, type.FullName);
        }

        public T Item { get; }

        private AppDomain Domain { get; set; }

        public void Dispose()
        {
            if (this.Domain != null)
            {
                AppDomain.Unload(this.Domain);
                // Cleared so that a repeated Dispose skips the unload.
                this.Domain = null;
            }
        }
    }
}
