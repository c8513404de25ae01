using System.Windows.Forms;

namespace BrameRo.Forms
{
    /// <summary>
    /// The account's daily report window. Only CAccount.m_oReportForm names it; nothing opens a
    /// report yet.
    /// </summary>
    public class DailyReportForm : Form
    {
    }
}
