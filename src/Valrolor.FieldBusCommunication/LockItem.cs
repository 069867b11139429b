/*
 * Object used as a lock target, carrying a read-only description string.
 */
namespace Valrolor.FieldBusCommunication
{
    public class LockItem
    {
        public LockItem(string lockDescription)
        {
            LockDescription = lockDescription;
        }

        public string LockDescription { get; private set; }
    }
}
