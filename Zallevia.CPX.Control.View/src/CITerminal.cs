/*
 * Hosts a terminal that sends typed commands over the ICIConnection set in Connection and appends
 * each reply to a text log. Replies arrive through the connection's CommandSent event rather than
 * from Send's out value. With "log all" unchecked, only the reply to the terminal's own command is
 * shown, because pressing Enter or the send button sets a one-shot flag that the event handler
 * clears.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zallevia.CPX.CI;
using System.Windows.Input;


namespace Zallevia.CPX.Control.View
{
    /// <summary>
    /// Interaktionslogik für CITerminal.xaml
    /// </summary>
    public partial class CITerminal : UserControl
    {
        private ICIConnection _Connection;
        /// <summary>
        /// One-shot flag: set just before this terminal sends a command, cleared after the next
        /// CommandSent entry is logged.
        /// </summary>
        bool logNextReply;

        public ICIConnection Connection
        {
            get { return _Connection; }
            // The handler moves from the old connection to the new one; value must not be null.
            set
            {
                if (_Connection != null)
                    _Connection.CommandSent -= new CommandSentEventHandler(_Connection_CommandSent);
                _Connection = value;
                _Connection.CommandSent += new CommandSentEventHandler(_Connection_CommandSent);


            }
        }

        void _Connection_CommandSent(object sender, ComandSentEventArgs e)
        {
            // Logs every exchange when "log all" is checked, otherwise only the one flagged by
            // Button_Click, so traffic sent by other users of the connection stays hidden.
            if (checkBoxlogAll.IsChecked.Value | logNextReply)
            {
                txtContent.Text += String.Format("\n{0}={1}", e.Command, e.Answer);
                // Scrolls only when the view already sits at the bottom, so a user who scrolled up
                // to read older lines is not pulled down.
                if (Scroller.VerticalOffset == Scroller.ScrollableHeight)
                {
                    Scroller.ScrollToEnd();

                }
                logNextReply = false;
            }
        }

        public CITerminal()
        {
            InitializeComponent();

        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
                return;
            // Enter reuses the send button's logic; the null arguments are never read.
            Button_Click(null, null);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Set before Send so the CommandSent event raised for this command is logged even when
            // "log all" is off.
            logNextReply = true;
            string answer;

            // The out answer is ignored here; the text reaches the log through
            // _Connection_CommandSent.
            Connection.Send(Input.Text, out answer);

        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.txtContent.Text = "";
        }
    }
}
