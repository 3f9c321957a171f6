/*
 * Starts the Mac Catalyst app through UIKit, with AppDelegate as its delegate.
 */
using UIKit;

namespace CardManager;

public partial class Program
{
    static void Main(string[] args)
    {
        UIApplication.Main(args, null, typeof(AppDelegate));
    }
}
