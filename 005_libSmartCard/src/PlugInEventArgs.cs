using System;

namespace libSmartCard
{
    /// <summary>
    /// Event arguments of libCustomUI's ISmartPlugIn: a plug-in changed the control it shows.
    /// </summary>
    public class UserControlChangedArgs : EventArgs { }

    /// <summary>
    /// Event arguments of libCustomUI's ISmartPlugIn: a card event for all plug-ins.
    /// </summary>
    public class GlobalCardControlArgs : EventArgs { }
}
