using Xamarin.Forms;

namespace QuabeTro.Trigger
{
    /// <summary>
    /// Gives the Entry the focus (Focused true) or takes it away (false) when the trigger fires.
    /// </summary>
    public class EntryFocusTriggerAction : TriggerAction<Entry>
    {
        public bool Focused { get; set; }

        protected override void Invoke(Entry entry)
        {
            if (Focused)
                entry.Focus();
            else
                entry.Unfocus();
        }
    }
}
