/*
 * Supplies a fixed vendor code to VendorCode through the base constructor.
 */
namespace Caldato.Sentinel
{
    public class SbVendorCode : VendorCode
    {
        private const string _c = "<VENDOR_CODE>";
        public SbVendorCode() : base("<VENDOR_CODE>") { }
    }
}
