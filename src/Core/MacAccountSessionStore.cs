/*
 * Stores one token per api string in the macOS keychain as a generic password: the service bytes
 * are fixed per instance and the api string is the account. A PlayerPrefs integer flag for each
 * api records whether a token was saved. Read checks that flag before it touches the keychain,
 * Save sets it only after the keychain write succeeds, and Delete clears it first. Each public
 * method looks the item up and then, in a finally block, releases whatever the lookup returned.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

namespace MurderMystery.Core
{
    public sealed class MacAccountSessionStore : IAccountSessionStore
    {
        const string Security = "/System/Library/Frameworks/Security.framework/Security";
        const string CoreFoundation = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";
        /// <summary>
        /// Keychain status for a missing item. Every method treats it as an expected outcome, while
        /// Check turns any other nonzero status into an exception.
        /// </summary>
        const int NotFound = -25300;
        readonly byte[] service;
        readonly string preferencePrefix;

        public MacAccountSessionStore(
            string serviceName = "com.example.studio.account-session")
        {
            service = Encoding.UTF8.GetBytes(serviceName);
            // The flag key is the service name followed by the api string. For example, service
            // "svc" and api "auth" give the key "svc.enabled.auth".
            preferencePrefix = serviceName + ".enabled.";
        }

        [DllImport(Security, EntryPoint = "SecKeychainFindGenericPassword")]
        static extern int SecKeychainFindGenericPassword(
            IntPtr keychain,
            uint serviceLength,
            byte[] service,
            uint accountLength,
            byte[] account,
            out uint length,
            out IntPtr data,
            out IntPtr item);

        [DllImport(Security, EntryPoint = "SecKeychainAddGenericPassword")]
        static extern int SecKeychainAddGenericPassword(
            IntPtr keychain,
            uint serviceLength,
            byte[] service,
            uint accountLength,
            byte[] account,
            uint length,
            byte[] data,
            IntPtr item);

        [DllImport(Security, EntryPoint = "SecKeychainItemModifyAttributesAndData")]
        static extern int SecKeychainItemModifyAttributesAndData(
            IntPtr item,
            IntPtr attributes,
            uint length,
            byte[] data);

        [DllImport(Security, EntryPoint = "SecKeychainItemFreeContent")]
        static extern int SecKeychainItemFreeContent(IntPtr attributes, IntPtr data);

        [DllImport(Security, EntryPoint = "SecKeychainItemDelete")]
        static extern int SecKeychainItemDelete(IntPtr item);

        [DllImport(CoreFoundation, EntryPoint = "CFRelease")]
        static extern void CFRelease(IntPtr item);

        public string Read(string api)
        {
            // A cleared or absent flag returns null at once, so a token still left in the keychain
            // after Delete is not returned.
            if (PlayerPrefs.GetInt(preferencePrefix + api, 0) != 1) return null;
            var account = Encoding.UTF8.GetBytes(api);
            // The lookup returns the password bytes and an item reference. Both are released in
            // the finally block, even when Check throws.
            var status = SecKeychainFindGenericPassword(
                IntPtr.Zero, (uint)service.Length, service,
                (uint)account.Length, account,
                out var length, out var data, out var item);
            try
            {
                if (status == NotFound) return null;
                Check(status);
                // The length cast is checked, so a length above int.MaxValue throws instead of
                // wrapping to a negative array size.
                var bytes = new byte[checked((int)length)];
                Marshal.Copy(data, bytes, 0, bytes.Length);
                return Encoding.UTF8.GetString(bytes);
            }
            finally { Release(data, item); }
        }

        public void Save(string api, string token)
        {
            var account = Encoding.UTF8.GetBytes(api);
            var value = Encoding.UTF8.GetBytes(token);
            // Save either adds or overwrites. It looks the item up, adds a new one when none
            // exists, and otherwise replaces the existing item's data in place.
            var status = SecKeychainFindGenericPassword(
                IntPtr.Zero, (uint)service.Length, service,
                (uint)account.Length, account,
                out _, out var data, out var item);
            try
            {
                if (status == NotFound)
                    Check(SecKeychainAddGenericPassword(
                        IntPtr.Zero, (uint)service.Length, service,
                        (uint)account.Length, account,
                        (uint)value.Length, value, IntPtr.Zero));
                else
                {
                    Check(status);
                    Check(SecKeychainItemModifyAttributesAndData(
                        item, IntPtr.Zero, (uint)value.Length, value));
                }
                // The flag is written only after the keychain call succeeds. If Check throws, the
                // flag is left unchanged and Read keeps giving its previous answer.
                PlayerPrefs.SetInt(preferencePrefix + api, 1);
                PlayerPrefs.Save();
            }
            finally { Release(data, item); }
        }

        public void Delete(string api)
        {
            // Clearing the flag first means Read returns null even if the keychain lookup or
            // deletion below throws.
            PlayerPrefs.SetInt(preferencePrefix + api, 0);
            PlayerPrefs.Save();
            var account = Encoding.UTF8.GetBytes(api);
            var status = SecKeychainFindGenericPassword(
                IntPtr.Zero, (uint)service.Length, service,
                (uint)account.Length, account,
                out _, out var data, out var item);
            try
            {
                // A missing item counts as already deleted, so repeated Delete calls do not throw.
                if (status == NotFound) return;
                Check(status);
                Check(SecKeychainItemDelete(item));
            }
            finally { Release(data, item); }
        }

        static void Check(int status)
        {
            if (status != 0)
                throw new InvalidOperationException("Mac Keychain status: " + status);
        }

        /// <summary>
        /// Frees the password buffer through the Security framework and the item reference through
        /// CFRelease. Zero pointers, such as those a failed lookup can leave, are skipped.
        /// </summary>
        static void Release(IntPtr data, IntPtr item)
        {
            if (data != IntPtr.Zero) SecKeychainItemFreeContent(IntPtr.Zero, data);
            if (item != IntPtr.Zero) CFRelease(item);
        }
    }
}
