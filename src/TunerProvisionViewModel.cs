/*
 * Backs a screen titled "Provision" whose PortalWebCommand opens a fixed portal page in the
 * browser.
 */
using System.Windows.Input;
using Plugin.Share;

namespace syreFen
{
    public class TunerProvisionViewModel : BaseViewModel
    {
        public TunerProvisionViewModel()
        {
            Title = "Provision";
            PortalWebCommand = new Command(() => { CrossShare.Current.OpenBrowser("https://tuners.portal.example/"); });
        }

        public ICommand PortalWebCommand { get; }
    }
}
