// Stand-in for Crosstales Bad Word Filter's ManagerMask: which filters BWFManager applies.
using System;

namespace Crosstales.BWF.Model
{
    /// <summary>The filters to apply; All is every one of them.</summary>
    [Flags]
    public enum ManagerMask
    {
        None = 0,
        BadWord = 1,
        Domain = 2,
        Capitalization = 4,
        Punctuation = 8,
        All = BadWord | Domain | Capitalization | Punctuation
    }
}
