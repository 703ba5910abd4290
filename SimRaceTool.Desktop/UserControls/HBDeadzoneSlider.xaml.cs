/*
 * Has no state or behavior beyond loading its markup in the constructor.
 */
using System.Windows.Controls;

namespace SimRaceTool.Desktop.UserControls;

public partial class HBDeadzoneSlider : UserControl
{
    public HBDeadzoneSlider()
    {
        InitializeComponent();
    }
}
