using System;

namespace MelrerexAppFramework
{
    /// <summary>
    /// One module of an app: its navigation entry, the heading shown above its view, and the
    /// builder that draws the view. Key, SingularName and MetricLabel are carried for the app's
    /// own use; the shell shows none of them.
    /// </summary>
    public class MelrerexModuleDefinition
    {
        public string Key { get; set; } = "";
        public string Title { get; set; } = "";
        public string Subtitle { get; set; } = "";
        public string SingularName { get; set; } = "";
        public string MetricLabel { get; set; } = "";
        public string WorkflowHint { get; set; } = "";
        /// <summary>
        /// Fills the panel it is given with the module's view. The shell calls it each time the
        /// module is shown, with a new panel and the window itself.
        /// </summary>
        public Action<System.Windows.Controls.StackPanel, DetailedMelrerexWindow>? CustomViewBuilder { get; set; }
    }
}
