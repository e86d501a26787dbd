// Stand-in for the licence check. It ALWAYS refuses: Check() and Check(bool) return false, whatever the
// machine, key file or setting. No key, no setting and no argument can make it pass.
namespace uServeRegister
{
    public static class Validate
    {
        public static bool Check() => false;

        public static bool Check(bool showMessage) => false;
    }
}
