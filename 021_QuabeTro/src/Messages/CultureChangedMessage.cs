/*
 * Carries the culture to switch to, built either from a given CultureInfo or from a culture name.
 */
using System.Globalization;

namespace QuabeTro.Messages
{
    public class CultureChangedMessage
    {
        public CultureInfo NewCultureInfo { get; private set; }

        /// <summary>
        /// The name is turned into a CultureInfo at once, so an unknown culture name throws here
        /// rather than at the receiver.
        /// </summary>
        public CultureChangedMessage(string lngName) : this(new CultureInfo(lngName))
        { }

        public CultureChangedMessage(CultureInfo newCultureInfo)
        {
            this.NewCultureInfo = newCultureInfo;
        }
    }
}
