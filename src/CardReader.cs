using System;
using System.Windows.Forms;

namespace Pridabex.LIMS
{
    public class CardReader
    {
        public Form Container { get; set; }

        public delegate void CardReadedHandler(string cardId);
        public event CardReadedHandler CardReaded;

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
            if (e.KeyValue == 13)
            {
                if (this.cardId.Length == CardReader.CardIdLen && this.CardReaded != null)
                {
                    this.CardReaded(this.cardId);
                }
                this.cardId = "";
            }
            else
            {
                if ((e.KeyValue >= 96 && e.KeyValue <= 105) ||
                    (e.KeyValue >= 48 && e.KeyValue <= 57))
                {
                    // number-pad keys (96-105) give the same digits as the top row (48-57)
                    this.cardId += ((char)(e.KeyValue >= 96 ? e.KeyValue - 48 : e.KeyValue)).ToString();
                }
                else
                {
                    this.cardId = "";
                }
            }
        }        
    }
}
