/*
 * Starts a native updater library once per launch on macOS players. StartAtLaunch checks the
 * platform, API base URL and release build number through IsSupported. It then loads a dylib from
 * the Plugins folder with dlopen, finds its start symbol with dlsym and calls it through a Cdecl
 * delegate. The started flag blocks repeat calls, and it is reset on subsystem registration so it
 * clears even when domain reload is off.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

namespace MurderMystery.Core
{
    public static class ReleaseUpdate
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Reset() => started = false;
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void StartUpdater();
        static bool started;

        [DllImport("/usr/lib/libSystem.B.dylib")]
        static extern IntPtr dlopen(string path, int mode);

        [DllImport("/usr/lib/libSystem.B.dylib")]
        static extern IntPtr dlsym(IntPtr handle, string symbol);

        public static bool IsSupported(RuntimePlatform platform, string api, int build)
        {
            return platform == RuntimePlatform.OSXPlayer &&
                build > 0 && api == "https://game.example/api/v1";
        }

        public static void StartAtLaunch()
        {
            if (started || !IsSupported(Application.platform,
                PlaytestConnection.ApiBaseUrl, PlaytestConnection.ReleaseBuildNumber))
                return;
            // Set before loading, so a failed load is not retried later in the same session.
            started = true;
            try
            {
                string path = Path.Combine(Application.dataPath, "Plugins", "libDecoUpdater.dylib");
                IntPtr handle = dlopen(path, 2);
                if (handle == IntPtr.Zero)
                    throw new InvalidOperationException("Cannot load the embedded updater.");
                IntPtr start = dlsym(handle, "DecoUpdaterStart");
                if (start == IntPtr.Zero)
                    throw new InvalidOperationException("Missing updater entry point.");
                Marshal.GetDelegateForFunctionPointer<StartUpdater>(start)();
            }
            catch (Exception exception)
            {
                // Any load or call failure is only logged as a warning, and the game carries on.
                Debug.LogWarning("[ReleaseUpdate] " + exception.Message);
            }
        }
    }
}
