/*
 * Fixes the vendor code string of a VendorCode through the base constructor.
 */
namespace Caldato.Sentinel
{
    public class DemoVendorCode : VendorCode
    {
        private const string _demo = "<DEMO_VENDOR_CODE>";

        public DemoVendorCode() : base("<DEMO_VENDOR_CODE>") { }
    }
}
