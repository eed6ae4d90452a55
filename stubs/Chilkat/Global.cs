// Stand-in for Chilkat.Global: the licence unlock. It is a licence check and always refuses.
namespace Chilkat
{
    public class Global
    {
        public string LastErrorText { get; private set; } = "";

        /// <summary>0 locked, 1 trial, 2 purchased unlock code.</summary>
        public int UnlockStatus { get; private set; }

        public bool UnlockBundle(string unlockCode)
        {
            UnlockStatus = 0;
            LastErrorText = "UnlockBundle: this stand-in holds no licence and accepts no unlock code.";
            return false;
        }
    }
}
