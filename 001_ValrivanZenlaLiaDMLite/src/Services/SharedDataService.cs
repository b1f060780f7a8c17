/*
 * Keeps a small string key/value store in a JSON file under the user's application-data folder, so
 * that separate app processes can share values such as the theme type. Get and Set each wait on a
 * named system-wide mutex before touching the file, then read the whole file; Set writes the whole
 * updated dictionary back. Errors are written to the console and swallowed, so Get falls back to
 * an empty string and Set just returns.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Threading;

using Newtonsoft.Json;

namespace Valrivan.ZenlaLia.DM_Lite.Services
{
    public class SharedDataService
    {

        #region Static Readonly Fields

        /// <summary>
        /// The per-user application-data folder; Set creates the DM-Lite subfolder on first write.
        /// </summary>
        private static readonly string _fileDir =
                                System.IO.Path.Combine(
                                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                                    "DM-Lite");

        private static readonly string _filePath =
                                System.IO.Path.Combine(_fileDir, "sharedData.json");

        private static readonly SharedDataService _instance = new SharedDataService();

        /// <summary>
        /// Key under which callers store the theme type.
        /// </summary>
        public static readonly string ThemeTypeKey = "ThemeType";

        #endregion

        #region Fields

        /// <summary>
        /// The Global\ prefix makes the mutex visible across sessions, so every process using this
        /// name is serialised on the file. It starts unowned and is acquired per call.
        /// </summary>
        private readonly Mutex _mutex = new Mutex(false, @"Global\dmlite.sharedData");

        #endregion

        #region ctor

        private SharedDataService()
        {
        }

        #endregion

        #region Public Properties
        public static SharedDataService Instance
        {
            get
            {
                return _instance;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns an empty string when the file or the key is missing or anything fails, so
        /// callers cannot tell a missing key from one stored as an empty string.
        /// </summary>
        public String Get(String key, long timeout = 500)
        {
            bool isMutexOwner = false;
            try
            {
                // The timeout is in milliseconds. If the wait times out, the file is still read
                // without the lock and the release is skipped.
                try
                {
                    isMutexOwner = _mutex.WaitOne(TimeSpan.FromMilliseconds(timeout));
                }
                catch (AbandonedMutexException)
                {
                    // An instance exited holding it: this thread owns it now and must release it.
                    isMutexOwner = true;
                }

                if (File.Exists(_filePath))
                {
                    String json = File.ReadAllText(_filePath);
                    IDictionary<String, String> keyValues =
                        JsonConvert.DeserializeObject<Dictionary<String, String>>(json);
                    // A missing key gives String.Empty rather than an exception.
                    if (keyValues.ContainsKey(key))
                    {
                        return keyValues[key];
                    }
                    return String.Empty;
                }
                return String.Empty;
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
                return String.Empty;
            }
            finally
            {
                // A mutex must be released by the thread that owns it; acquire and release sit in
                // the same method, so they happen on the same thread.
                if (isMutexOwner)
                {
                    _mutex.ReleaseMutex();
                }
            }
        }
        /// <summary>
        /// Read-modify-write of the whole file. As in Get, a timed-out wait still goes ahead, just
        /// without holding the lock. Example: a file holding {"A":"1"} with Set("B","2") becomes
        /// {"A":"1","B":"2"}.
        /// </summary>
        public void Set(String key, String value, long timeout = 500)
        {
            bool isMutexOwner = false;
            try
            {
                try
                {
                    isMutexOwner = _mutex.WaitOne(TimeSpan.FromMilliseconds(timeout));
                }
                catch (AbandonedMutexException)
                {
                    isMutexOwner = true;
                }

                if (!Directory.Exists(_fileDir))
                {
                    Directory.CreateDirectory(_fileDir);
                }

                Dictionary<String, String> keyValues;
                if (File.Exists(_filePath))
                {
                    String json = File.ReadAllText(_filePath);
                    // An empty or "null" file holds no keys yet.
                    keyValues = JsonConvert.DeserializeObject<Dictionary<String, String>>(json) ?? new Dictionary<String, String>();
                }
                else
                {
                    keyValues = new Dictionary<String, String>();
                }

                // An existing key is overwritten; a new one is added, so each key appears once.
                if (keyValues.ContainsKey(key))
                {
                    keyValues[key] = value;
                }
                else
                {
                    keyValues.Add(key, value);
                }

                string newJson = JsonConvert.SerializeObject(keyValues);
                // Replaces the file's entire contents, so keys written by others since the read
                // above would be lost if the lock was not held.
                File.WriteAllText(_filePath, newJson, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
            }
            finally
            {
                if (isMutexOwner)
                {
                    _mutex.ReleaseMutex();
                } 
            } 
        }

        #endregion
    }
}
