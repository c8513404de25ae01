using System;
using System.Windows.Forms;

namespace BrameRo
{
    public class NewIDOrderForm : Form
    {
        public void UpdateForm() { }
        public void OnConfirmIDOrderReceive() { }
        public void OnRejectIDOrderReceive() { }
    }
}
