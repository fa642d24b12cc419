/*
 * Binds a single-bit IO channel to a checkbox row that can also switch the channel active or
 * inactive. The constructor turns the channel's value and active-state events into PropertyChanged
 * for Value and IsActive. Both properties read and write the channel directly, with no cached
 * copy, so the view always shows the channel's current state.
 */
using Zallevia.CPX.Control.Resources;
using Zallevia.CPX.Control.Model;
using Zallevia.SimplePropertyGrid;
using System;

namespace Zallevia.CPX.Control.View.PropertyEditorVMs
{
    internal class CheckBoxIOEditorVM : ViewModelBase, ICheckBoxEditorVM, ICheckablePropertyViewerVM
    {
        private IOChannel channel;

        public CheckBoxIOEditorVM(IOChannel channel)
        {
            this.channel = channel;
            channel.ValueChanged += channel_ValueChangedHandler;
            channel.IsActiveChanged += channel_IsActiveChangedHandler;
        }
        void channel_IsActiveChangedHandler(IOChannel channel)
        {
            FirePropertyChanged("IsActive");
        }

        private void channel_ValueChangedHandler(IOChannel channel)
        {
            FirePropertyChanged("Value");
        }

        public bool IsActive
        {
            get
            {
                return this.channel.IsActive;
            }
            set
            {
                this.channel.IsActive = value;
            }
        }

        public string Caption
        {
            get
            {
                // The caption is empty, so the checkbox shows no text of its own.
                return "";
            }
        }

        public bool Value
        {
            get { return this.channel.Value != 0; }
            // Writes 1 or 0; any nonzero value reads as checked.
            set { this.channel.Value = (UInt64)(value ? 1 : 0); }
        }
    }
}
