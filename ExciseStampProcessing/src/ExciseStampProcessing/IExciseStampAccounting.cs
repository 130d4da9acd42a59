/*
 * Contract for recording excise stamps as received and as scanned, listing each kind for a date
 * range, and asking whether a given stamp has been scanned.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ExciseStampProcessing
{
    public interface IExciseStampAccounting
    {
        void AddIncomingStamp(string stamp);

        void StampScanned(string stamp);
        IEnumerable<string> IncomingStamps(System.DateTime from, System.DateTime to);
        IEnumerable<string> ScannedStamps(System.DateTime from, System.DateTime to);

        bool IsStampScanned(string stamp);

    }
}
