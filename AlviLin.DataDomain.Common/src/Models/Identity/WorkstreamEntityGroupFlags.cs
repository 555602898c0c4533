/*
 * Bit flags stored in a long: AllowJobCreationApi is 1 and AllowJobCreationManual is 2, so both
 * together give 3.
 */
using System;

namespace AlviLin.DataDomain.Common.Models.Identity
{
    [Flags]
    public enum WorkstreamEntityGroupFlags : long
    {
        Unset = 0,

        AllowJobCreationApi = 1 << 0,

        AllowJobCreationManual = 1 << 1
    }
}
