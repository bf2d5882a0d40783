// Stand-in for the licensing vendor's TurboActivate library and its activation server, which are
// not available here. It has only the members that ViewModel and ReVerifyNow call, and it always
// refuses: never genuine, never activated, no trial started, nothing deactivated. The program
// therefore starts as an expired trial with hand-history scanning turned off.
using System;

namespace wyDay.TurboActivate
{
    public class TurboActivateException : Exception
    {
        public TurboActivateException(string message) : base(message)
        {
        }
    }

    public class TurboActivate
    {
        public TurboActivate(string versionGuid, string pdetsFilename)
        {
        }

        public IsGenuineResult IsGenuine(uint daysBetweenChecks, uint graceDaysOnInetErr, bool skipOffline, bool offlineShowInetErr)
        {
            return IsGenuineResult.NotGenuine;
        }

        public bool IsActivated()
        {
            return false;
        }

        public void UseTrial(TA_Flags flags, string extraData)
        {
            throw new TurboActivateException("no activation server: the trial cannot be started");
        }

        public uint TrialDaysRemaining(TA_Flags useTrialFlags)
        {
            return 0;
        }

        public void Deactivate(bool eraseProductKey)
        {
            throw new TurboActivateException("not activated");
        }
    }
}
