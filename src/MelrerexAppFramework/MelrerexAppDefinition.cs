using System.Collections.Generic;

namespace MelrerexAppFramework
{
    /// <summary>
    /// Describes an app to the window shell: the names shown in its header and title bar, the
    /// accent colour, the data file that keeps the activity log, and the modules in navigation
    /// order.
    /// </summary>
    public class MelrerexAppDefinition
    {
        public string AppName { get; set; } = "";
        public string AppVersion { get; set; } = "";
        public string Brand { get; set; } = "";
        public string Title { get; set; } = "";
        public string Subtitle { get; set; } = "";
        public string AccentColor { get; set; } = "";
        /// <summary>
        /// The file name only. The shell places it in a folder named AppName under the user's
        /// application-data folder.
        /// </summary>
        public string DataFileName { get; set; } = "";
        public List<MelrerexModuleDefinition> Modules { get; set; } = new List<MelrerexModuleDefinition>();
    }
}
