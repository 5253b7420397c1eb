/*
 * Code-behind for a XAML resource dictionary whose markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlviLiaTokenCert.Assets.Res
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DimemTemplate : ResourceDictionary
    {
        public DimemTemplate()
        {
            // Loads the resources declared in the XAML; without this call the dictionary stays
            // empty.
            InitializeComponent();
        }
    }
}
