// Stand-in for the browser object that a real browser hands a band (its interop assembly is
// generated on Windows): only the members the project calls.
using System;

namespace SHDocVw
{
    public class WebBrowserClass
    {
        public string LocationURL { get; private set; }

        public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
        {
            LocationURL = URL;
            Console.WriteLine("Navigate: " + URL);
        }
    }
}
