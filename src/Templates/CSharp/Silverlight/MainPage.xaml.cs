/*
 * Template code for the main page, whose constructor loads its XAML.
 */
using System.Windows.Controls;

namespace $safeprojectname$
{
    public partial class MainPage : UserControl
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}
