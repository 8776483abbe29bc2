/*
 * Loads an HTTPS certificate by subject name from a named certificate store, or installs a PFX
 * file into the current user's personal store. LoadCertificate passes a null file path and
 * password, so it never reaches the file fallback in GetCertificate. It returns either a store
 * match or null after logging the error.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using ELLEDEX.COMMON;

namespace LantaTec {
    public static class X509Certs {
        public static X509Certificate2 LoadCertificate(string storeName, string storeLocation, string issuer) {
            try {
                string filePath = null, password = null;
                return GetCertificate(storeName, storeLocation, issuer, filePath, password);
            } catch (Exception e) {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Error: Unable to load HTTPS Certificate " + e.Message);
            }
            return null;
        }
        public static void AddCertificate(string filePath, string password) {
            // The constructor with OpenFlags opens the store for writing. PersistKeySet keeps the
            // imported private key in the key store after the certificate object is gone.
            using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser, OpenFlags.ReadWrite)) {
                store.Add(new X509Certificate2(filePath, password, X509KeyStorageFlags.PersistKeySet));
            }
        }

        /*
        * Get an X509 certificate.
        * Returns the certificate or throws if it can't be retrieved.
        */
        private static X509Certificate2 GetCertificate(string storeName, string storeLocation, string issuer, string filePath, string password) {
            if (storeName != null && storeLocation != null) {
                // storeLocation must be a StoreLocation name such as "CurrentUser" or
                // "LocalMachine"; any other value makes Enum.Parse throw.
                using (X509Store store = new X509Store(storeName, Enum.Parse<StoreLocation>(storeLocation))) {
                    store.Open(OpenFlags.ReadOnly);
                    // The issuer argument is matched against subject names, and validOnly is
                    // false, so expired or untrusted certificates also match. When several match,
                    // the first is returned.
                    X509Certificate2Collection certCollection = store.Certificates.Find(X509FindType.FindBySubjectName, issuer, false);
                    if (certCollection.Count > 0) {
                        MMDebug.ConsoleWriteLine("Info: Using certificate: " + certCollection[0].FriendlyName + " from: " + storeName + " " + storeLocation + " " + issuer);
                        return certCollection[0];
                    }
                }
            }
            // This is reached when the store arguments are null or no certificate matched.
            if (filePath != null && password != null) {
                return new X509Certificate2(filePath, password);
            }
            throw new InvalidOperationException("Certificate not found for " + storeName + " " + storeLocation + " " + issuer + " " + filePath + ".");
        }
    }
}
