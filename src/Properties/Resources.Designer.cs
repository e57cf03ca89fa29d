namespace AllPrograms.Properties
{
    /// <summary>
    /// A strongly typed resource class for looking up the icons in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("AllPrograms.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Icon folder_closed_icon
        {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("folder_closed_icon"); }
        }

        internal static global::System.Drawing.Icon folder_opened_icon
        {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("folder_opened_icon"); }
        }

        internal static global::System.Drawing.Icon question_icon
        {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("question_icon"); }
        }
    }
}
