// Stand-in for the Unity Ads SDK (UnityEngine.Advertisements): no ad is fetched. Show "plays" the
// video and asks the viewer on standard input whether it was watched to the end ("watched") or
// skipped; no answer is a failed show.
using System;

namespace UnityEngine.Advertisements {

    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement {
        static bool initialized;

        public static bool isSupported { get { return true; } }

        public static void Initialize (string gameId, bool testMode) {
            initialized = true;
            Console.WriteLine ("[Unity Ads] initialized " + gameId);
        }

        public static bool isReady (string zone) {
            return initialized;
        }

        public static void Show (string zone, ShowOptions options) {
            Console.WriteLine ("[Unity Ads] video in " + zone + ": watched or skipped?");
            string answer = Console.ReadLine ();
            options.resultCallback (answer == null ? ShowResult.Failed : answer.Trim () == "watched" ? ShowResult.Finished : ShowResult.Skipped);
        }
    }
}
