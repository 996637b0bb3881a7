namespace RenlaTo.Commands.Platform.Properties
{
    /// <summary>
    /// Strongly typed access to the command icons in Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static global::System.Resources.ResourceManager resourceManager;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceManager ?? (resourceManager = new global::System.Resources.ResourceManager("RenlaTo.Commands.Platform.Properties.Resources", typeof(Resources).Assembly));

        internal static global::System.Drawing.Bitmap command_business_apps => (global::System.Drawing.Bitmap)ResourceManager.GetObject("command_business_apps");
        internal static global::System.Drawing.Bitmap command_business_center_work_item => (global::System.Drawing.Bitmap)ResourceManager.GetObject("command_business_center_work_item");
        internal static global::System.Drawing.Bitmap command_lighthouse_functions => (global::System.Drawing.Bitmap)ResourceManager.GetObject("command_lighthouse_functions");
        internal static global::System.Drawing.Bitmap command_server_alert => (global::System.Drawing.Bitmap)ResourceManager.GetObject("command_server_alert");
        internal static global::System.Drawing.Bitmap command_server_asset => (global::System.Drawing.Bitmap)ResourceManager.GetObject("command_server_asset");
        internal static global::System.Drawing.Bitmap command_server_business_event => (global::System.Drawing.Bitmap)ResourceManager.GetObject("command_server_business_event");
        internal static global::System.Drawing.Bitmap command_server_credential => (global::System.Drawing.Bitmap)ResourceManager.GetObject("command_server_credential");
        internal static global::System.Drawing.Bitmap command_server_distributed_lock => (global::System.Drawing.Bitmap)ResourceManager.GetObject("command_server_distributed_lock");
        internal static global::System.Drawing.Bitmap command_server_email => (global::System.Drawing.Bitmap)ResourceManager.GetObject("command_server_email");
        internal static global::System.Drawing.Bitmap command_server_job => (global::System.Drawing.Bitmap)ResourceManager.GetObject("command_server_job");
        internal static global::System.Drawing.Bitmap command_server_queue_item => (global::System.Drawing.Bitmap)ResourceManager.GetObject("command_server_queue_item");
        internal static global::System.Drawing.Bitmap command_server_schedule => (global::System.Drawing.Bitmap)ResourceManager.GetObject("command_server_schedule");
        internal static global::System.Drawing.Bitmap command_server_storage => (global::System.Drawing.Bitmap)ResourceManager.GetObject("command_server_storage");
    }
}
