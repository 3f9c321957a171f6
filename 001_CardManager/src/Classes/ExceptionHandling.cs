/*
 * Exposes a static logging hook that returns true for every call.
 */
using System;

namespace CardManager.Classes
{
    public partial class ExceptionHandling
    {
        public static bool LogException(Exception ex, string? exCaller) => true;
    }
}
