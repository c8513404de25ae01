using System;
using System.Windows.Forms;

namespace BrameRo
{
    public class NewOrderForm : Form
    {
        public void SetOrderAsDefault(COrder oOrder) { }
        public void UpdateForm() { }
        public void OnConfirmOrderReceive() { }
        public void OnRejectOrderReceive() { }
    }
}
