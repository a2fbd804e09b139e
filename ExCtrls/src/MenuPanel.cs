using System.Windows.Forms;

namespace ExCtrls
{
    public partial class MenuPanel : UserControl
    {
    }
}
