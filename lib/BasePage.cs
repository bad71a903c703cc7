/*
 * An empty Page subclass, so pages deriving from it behave exactly like Page.
 */
using System.Web.UI;

namespace FT
{
    public class BasePage : Page
    {
    }
}
