/*
 * A user control whose Text property reads and writes its txtDate text box directly.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

public class DateTimePickerUC : UserControl
{
    protected TextBox txtDate;

    public string Text
    {
        get { return this.txtDate.Text; }
        set { this.txtDate.Text = value; }
    }
}
