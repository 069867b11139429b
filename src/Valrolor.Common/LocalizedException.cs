/*
 * An exception whose Message is built from a LocalizedString each time it is read, rather than
 * fixed when the exception is created.
 */
using System;

namespace Valrolor.Common
{
    public class LocalizedException : Exception
    {
        public LocalizedException(LocalizedString localizedMessage)
            : base()
        {
            LocalizedMessage = localizedMessage;
        }

        public LocalizedString LocalizedMessage { get; private set; }

        public override string Message
        {
            get
            {
                return LocalizedMessage.ToString();
            }
        }
    }
}
