/*
 * Event data that records, in a read-only field, the kickoff reason a handler receives from
 * DeviceStatus.
 */
using BelveTor.Model.Common;

namespace BelveTor.Services
{
    public class KickoffEventArgs : System.EventArgs
    {
        public readonly DeviceStatus.KickoffReasonType KickoffReason;

        public KickoffEventArgs (DeviceStatus.KickoffReasonType kickoffReason)
        {
            this.KickoffReason = kickoffReason;
        }
    }
}
