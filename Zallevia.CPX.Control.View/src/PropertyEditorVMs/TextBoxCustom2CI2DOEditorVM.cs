/*
 * Text editor for a custom parameter that stores a 4-byte value. The bytes are read as Int32 or as
 * Single depending on the parameter's Type, and they are shown and edited as text. DisplayText and
 * EditText are always the same string.
 */
using Zallevia.CPX.Control.Resources;
using Zallevia.SimplePropertyGrid;
using System;
using System.Windows;

namespace Zallevia.CPX.Control.View.PropertyEditorVMs
{
    public class TextBoxCustom2CI2DOEditorVM : ViewModelBase, ITextBoxEditorVM
    {
        private CustomParameter2CI2DO parameter;

        public TextBoxCustom2CI2DOEditorVM(CustomParameter2CI2DO parameter)
        {
            this.parameter = parameter;
            parameter.DataChanged += parameter_DataChanged;
        }

        private void parameter_DataChanged(object sender, EventArgs e)
        {
            FirePropertyChanged("DisplayText");
            FirePropertyChanged("EditText");
        }

        public string DisplayText
        {
            get { return this.EditText; }
        }

        public string EditText
        {
            get

            {
                if (parameter.Type == CustomParameter2CI2DODataType.Integer)
                {
                    // Only the first four bytes of Data are read, and they are converted with
                    // BitConverter in the machine's byte order.
                    return BitConverter.ToInt32(this.parameter.Data, 0).ToString();
                }
                else
                {
                    return BitConverter.ToSingle(this.parameter.Data, 0).ToString();
                }
            }
            set
            {
                if (parameter.Type == CustomParameter2CI2DODataType.Integer)
                {
                    int intVal;
                    // TryParse uses the current culture. Example: "42" is stored as
                    // BitConverter.GetBytes(42), while "abc" leaves Data unchanged and shows the
                    // range message.
                    if (Int32.TryParse(value, out intVal))
                    {
                        this.parameter.Data = BitConverter.GetBytes(intVal);
                    }
                    else
                    {
                        MessageBox.Show(string.Format(CpxStrings._RangeInputError, Int32.MinValue, Int32.MaxValue));
                    }
                }
                else
                {
                    float floatVal;
                    if (float.TryParse(value, out floatVal))
                    {
                        this.parameter.Data = BitConverter.GetBytes(floatVal);
                    }
                    else
                    {
                        // For floats, the message gives negative and positive infinity as the
                        // range bounds.
                        MessageBox.Show(string.Format(CpxStrings._RangeInputError, Single.NegativeInfinity, Single.PositiveInfinity));
                    }
                }
                // Both notifications are raised even when parsing failed, so the text box reverts
                // to the value that is still stored.
                FirePropertyChanged("DisplayText");
                FirePropertyChanged("EditText");
            }
        }
    }
}
