using System;
using System.Text.Json;
using CardManager.Classes;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CardManager.Classes
{
    public partial class ExceptionHandling
    {
        /// <summary>
        /// Always returns true here; the exception and caller are not read.
        /// </summary>
        public static bool LogException(Exception ex, string? exCaller) => true;
    }
}
