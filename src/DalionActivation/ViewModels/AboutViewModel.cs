/*
 * Page model whose string properties carry version and contact details for its view to show; none
 * of them are filled here. It also opens links that the view passes in.
 */
using System;

namespace Caldato.DalionActivation.ViewModels
{
    public class AboutViewModel : PageViewModel
    {
        public AboutViewModel()
        {
        }
        public string Version { get; set; }
        public string WindowsVersion { get; set; }
        public string NetVersion { get; set; }
        public string HaspLicenseManagerVersion { get; set; }
        public string HaspApiVersion { get; set; }
        public string AdminAddress { get; set; }
        public string TelephoneNumber { get; set; }
        public void LinkClick(string url)
        {
            // Null or empty URLs do nothing, and a failure to start the process is shown to the
            // user rather than thrown.
            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url));
                }
                catch (Exception ex)
                {
                    ShowErrorMessage(ex);
                }
            }
        }
    }
}
