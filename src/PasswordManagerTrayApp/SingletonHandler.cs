using System.IO;

namespace PasswordManagerTrayApp
{
    /// <summary>
    /// Tells the first running copy of the program from a later one. The first copy locks a file
    /// in the temp folder until it ends; unlike a named Mutex, the lock is seen by other
    /// processes under Mono as on Windows.
    /// </summary>
    static class SingletonHandler
    {
        private static FileStream lockFile;

        public static bool Run()
        {
            try
            {
                lockFile = new FileStream(Path.Combine(Path.GetTempPath(), "PasswordManagerTrayApp.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                lockFile.Lock(0, 1);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
