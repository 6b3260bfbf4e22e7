// Stand-in for Plugin.Share: a phone's browser can't open here, so the link is printed and recorded.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.Share
{
    public static class CrossShare
    {
        public static List<string> Opened = new();

        public static ShareImplementation Current { get; } = new ShareImplementation();
    }

    public class ShareImplementation
    {
        public Task<bool> OpenBrowser(string url)
        {
            Console.WriteLine("[browser] " + url);
            lock (CrossShare.Opened)
                CrossShare.Opened.Add(url);
            return Task.FromResult(true);
        }
    }
}
