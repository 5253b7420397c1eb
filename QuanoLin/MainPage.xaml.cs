/*
 * Main page that loads its compiled XAML on top of WSBasePage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using QuanoLin.Workspace;

namespace QuanoLin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : WSBasePage
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}
