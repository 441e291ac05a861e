/*
 * Turns keystrokes from a keyboard-style card reader into card events. It hooks the form's key-up
 * events with key preview on, so it sees keys whatever control has focus. It collects digits and
 * raises CardReaded when Enter follows exactly ten of them.
 */
using System;
using System.Windows.Forms;

namespace Pridabex.LIMS
{
    public class CardReader
    {
        public Form Container { get; set; }

        public delegate void CardReadedHandler(string cardId);
        public event CardReadedHandler CardReaded;

        /// <summary>
        /// Nine digits followed by Enter are discarded, and so are eleven.
        /// </summary>
        private const int CardIdLen = 10;

        private string cardId;
        public CardReader(Form container)
        {
            this.Container = container;
            this.Container.KeyPreview = true;
            this.Container.KeyUp += Container_KeyUp;

            this.cardId = "";
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            
        }
        
        private void Container_KeyUp(object sender, KeyEventArgs e)
        {
            e.SuppressKeyPress = false;
            if (e.KeyCode == Keys.Enter)
            {
                if (this.cardId.Length == CardReader.CardIdLen && this.CardReaded != null)
                {
                    this.CardReaded(this.cardId);
                }
                this.cardId = "";
            }
            else
            {
                if ((e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9) ||
                    (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9))
                {
                    // number-pad keys give the same digits as the top row
                    this.cardId += ((char)(e.KeyCode >= Keys.NumPad0 ? e.KeyCode - Keys.NumPad0 + Keys.D0 : e.KeyCode)).ToString();
                }
                else
                {
                    // Any other key, such as a letter typed by hand, discards the partial id.
                    this.cardId = "";
                }
            }
        }        
    }
}
