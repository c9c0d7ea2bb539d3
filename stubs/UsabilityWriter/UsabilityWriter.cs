// Stand-in for the usage telemetry writer and uploader (UsabilityWriter, UEIP). Entries are written
// to a local usage file, as the real writer does before an upload; the upload service is not
// available here, so no upload is ever required and UploadFile does nothing.
using System;
using System.Globalization;
using System.IO;

namespace PelvaNia
{
    public class UsabilityWriter
    {
        private readonly string _FilePath = Path.Combine(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PelvaNia"), "Usability.log");

        /// <summary>
        /// Appends one line "time,taskKey" to the usage file.
        /// </summary>
        public void WriteEntry(DateTime time, string taskKey)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_FilePath));
            File.AppendAllText(_FilePath, String.Format(CultureInfo.InvariantCulture, "{0:o},{1}{2}", time, taskKey, Environment.NewLine));
        }

        /// <summary>
        /// There is no upload service to send the file to.
        /// </summary>
        public bool IsUploadRequired()
        {
            return false;
        }

        public void UploadFile()
        {
        }

        /// <summary>
        /// Deletes the usage file, as when the user turns UEIP off.
        /// </summary>
        public void RemoveFile()
        {
            if (File.Exists(_FilePath))
            {
                File.Delete(_FilePath);
            }
        }
    }
}
