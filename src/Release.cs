/*
 * Checks at start whether the server reports a newer build than the installed package, and
 * NewBuild opens the store page for this package. CheckBuild compares the reply's Build with the
 * package's VersionCode; a null reply sets Outofdate to false.
 */
using System.Threading.Tasks;
using Plugin.Share;
using syreFen.Models;

namespace syreFen
{
    public static class Release
    {
        /// <summary>
        /// Set at start when the server's build is above the app's own.
        /// </summary>
        public static bool Outofdate { get; private set; }

        public static async Task CheckBuild()
        {
            var response = await Backend.Post<ServerBuildResponse>(Backend.PostMethod.Build, new ServerPayload(), Backend.PostType.User);
            var context = Android.App.Application.Context;
            // The comparison is strictly less than, so equal builds count as current.
            Outofdate = response != null && context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode < response.Build;
        }

        public static void NewBuild()
        {
            CrossShare.Current.OpenBrowser("market://details?id=" + Android.App.Application.Context.PackageName);
        }
    }
}
