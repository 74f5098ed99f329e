/*
 * One row of an extended error list: the protocol event and entry it came from, plus error image,
 * headline, code, operating seconds and an in or out image.
 */
using Xamarin.Forms;
using DranoDor.LorneNix.Standard.Protocol;

namespace QuabeTro.Models
{
    public class ExtendedErrorListItem
    {
        public clsProtocolDataEvent ProtocolDataEvent { get; set; }
        public clsProtocolDataEntry ProtocolDataEntry { get; set; }

        public ImageSource ErrorImage { get; set; }
        public string ErrorWarningHeadline { get; set; }
        public string Code { get; set; }
        public uint OperatingSecounds { get; set; }
        public ImageSource InOrOut { get; set; }
    }
}
