/*
 * Adapts an IOChannel for a text-box editor in the property grid. The active flag is read from and
 * written to the channel. The display and edit text go through the channel's Format object.
 * Channel events are relayed as property-change notifications, so bound views refresh when the
 * channel changes.
 */
using Zallevia.SimplePropertyGrid;
using Zallevia.CPX.Control.Resources;
using Zallevia.CPX.Control.Model;
using System.Windows;

namespace Zallevia.CPX.Control.View.PropertyEditorVMs
{
    class TextBoxIOEditorVM : ViewModelBase, ITextBoxEditorVM, ICheckablePropertyViewerVM
    {
        IOChannel channel;

        public TextBoxIOEditorVM(IOChannel channel)
        {
            this.channel = channel;
            // The view model subscribes to both channel events for its whole life, because the
            // constructor never unsubscribes.
            channel.ValueChanged += new IOChannelValueChangedEventHandler(ch_ValueChangedHandler);
            channel.IsActiveChanged += new IOChannelActiveChangedEventHandler(ch_IsActiveChangedHandler);
        }

        void ch_IsActiveChangedHandler(IOChannel channel)
        {
            FirePropertyChanged("IsActive");
        }

        void ch_ValueChangedHandler(IOChannel channel)
        {
            FirePropertyChanged("DisplayText");
            // A value change alters both texts, so both are announced to the bindings.
            FirePropertyChanged("EditText");
        }

        public bool IsActive
        {
            get
            {
                return channel.IsActive;
            }
            set
            {
                channel.IsActive = value;
            }
        }
        public string DisplayText
        {
            get
            {
                return channel.Format.GetDisplayText(channel);
            }
        }

        public string EditText
        {
            get
            {
                return channel.Format.GetEditText(channel);
            }
            set
            {
                // Only InvalidValueException is caught and shown as a warning; the channel value
                // stays as the Format left it, and any other exception reaches the caller.
                try
                {
                    channel.Format.SetEditText(channel, value);
                }
                catch (InvalidValueException ex)
                {
                    MessageBox.Show(ex.Message, CpxStrings._InvalidValue, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }
    }
}
