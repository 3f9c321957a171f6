/*
 * Enumerates interface languages with fixed codes: German 1, English 2, Unknown 99.
 */
using libCustomUI;

namespace libCustomUI
{
    public enum Languages
    {
        German=1,
        English=2,
        Unknown = 99
    }
}
