/*
 * Enums for version tiers, notification kinds, login outcomes and combinable access-right bits;
 * they hold only values, no logic.
 */
using System;


namespace CardManager.Classes
{
    public enum VersionType
    {
        /// <summary>
        /// The tiers rise in steps of 10, so they can be compared in order.
        /// </summary>
        Standard = 10,
        Professional = 20,
        Developer = 30
    }

    public enum NotificationType
    {
        Info = 0,
        Success,
        Warning,
        Fail
    }

    public enum LoginReturn
    {
        LoggedIn = 0,
        WrongTry,
        Locked,
        Cancelled,
        CardRemoved,
        ConnError,
        PinVerifyError,
        WrongTry_2_left,
        WrongTry_1_left,
        WrongTry_0_left
    }
}

namespace CardManager.Views
{
    /// <summary>
    /// Each value is a distinct power of two, so rights combine with OR, for example UserRead |
    /// UserWrite = 12.
    /// </summary>
    [Flags]
    public enum AccessRights
    {
        EverybodyRead = 1,
        EverybodyWrite = 2,
        UserRead = 4,
        UserWrite = 8,
        AdminRead = 16,
        AdminWrite = 32,
        ReadOnly = 64,
        Sticky = 128
    }
}
