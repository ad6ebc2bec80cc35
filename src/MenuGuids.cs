using System;

namespace Microsoft.VisualStudio.Silverlight
{
    /// <summary>
    /// This Class is used to populate the menus and cmdUI Strings
    /// </summary>
    class MenuGuids
    {
        /// <summary>
        /// Private constructor: the class only carries static GUID fields and is never
        /// instantiated.
        /// </summary>
        private MenuGuids() { }
        //menu/command
        public static readonly Guid guidSilverlightCmdId = new Guid("{9685C4E9-4D67-4a43-BC3E-CF405F9DAC05}");
    }
}
