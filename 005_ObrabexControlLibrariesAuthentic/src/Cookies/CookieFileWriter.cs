/*
 * Stores a device cookie as text in a file under the roaming application-data folder, with both
 * paths fixed once in the constructor; Write creates the folder first and Read returns null when
 * the file is absent.
 */
using System;
using System.IO;

namespace Obrabex.ControlLibraries.Authentication.Cookies
{
    internal sealed class CookieFileWriter : ICookieFileWriter
    {
        private readonly string _cookiePath;
        private readonly string _cookieFullPath;

        public CookieFileWriter()
        {
            // The cookie lives in the roaming application-data folder, under the subfolders
            // "obrabex" and "6".
            _cookiePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "obrabex", "6");
            _cookieFullPath = Path.Combine(_cookiePath, "DeviceCookie.dat");
        }

        public void Write(string data)
        {
            Directory.CreateDirectory(_cookiePath);
            File.WriteAllText(_cookieFullPath, data);
        }

        public string Read()
        {
            if (string.IsNullOrEmpty(_cookieFullPath) || !File.Exists(_cookieFullPath))
            {
                return null;
            }
            // Trim means a file holding only whitespace reads back as an empty string, which
            // callers testing IsNullOrEmpty treat as no cookie.
            return File.ReadAllText(_cookieFullPath).Trim();
        }
    }
}
