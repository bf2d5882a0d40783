/*
 * Option-flag and result enums; TA_Flags bits combine with bitwise OR, and IsGenuineResult numbers
 * its outcomes from zero.
 */
using System;
using Microsoft.Win32;

namespace wyDay.TurboActivate
{
    [Flags]
    public enum TA_Flags : uint
    {
        /// <summary>
        /// Each value is a single bit, so TA_USER | TA_DISALLOW_VM gives 0x6.
        /// </summary>
        TA_SYSTEM = 0x1,

        TA_USER = 0x2,

        TA_DISALLOW_VM = 0x4,

        TA_UNVERIFIED_TRIAL = 0x10,

        TA_VERIFIED_TRIAL = 0x20
    }

    [Flags]
    public enum TA_DateCheckFlags : uint
    {
        TA_HAS_NOT_EXPIRED = 0x1
    }
    
    /*IsGenuine return values*/
    public enum IsGenuineResult : int
    {
        /// <summary>
        /// Implicitly numbered from zero: Genuine is 0 and InternetError is 4.
        /// </summary>
        Genuine, 
        GenuineFeaturesChanged, 
        NotGenuine, 
        NotGenuineInVM, 
        InternetError
    }                         
}
