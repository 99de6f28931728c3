/*
 * Two settable integer version numbers, one for the API and one for the application.
 */
namespace VelneNo
{
    /// <summary>API 與應用程式版本 (登入版本檢查用)</summary>
    public class VersionRecord
    {
        public int APIVersion { get; set; }

        public int AppVersion { get; set; }
    }
}
