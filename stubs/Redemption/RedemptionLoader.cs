// Stand-in for Redemption's RedemptionLoader (the vendor's loader class, not served here). The callers find it in
// Obrabex.Sdx.Office.Outlook.Internal (`Internal.RedemptionLoader`, and unqualified under that namespace), so it
// stands there; it hands out the in-memory stand-in objects of this assembly.
namespace Obrabex.Sdx.Office.Outlook.Internal
{
    public static class RedemptionLoader
    {
        public static Redemption.RDOSession new_RDOSession() => new Redemption.RDOSession();

        public static Redemption.SafeMailItem new_SafeMailItem() => new Redemption.SafeMailItem();
    }
}
