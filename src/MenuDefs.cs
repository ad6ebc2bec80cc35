/*
 * Groups command ids into enums named after their command sets, so a numeric command id can be
 * cast to a named member.
 */
namespace Microsoft.VisualStudio.Silverlight
{
    /// <summary>
    /// Decimal and hexadecimal literals are mixed and the list is not sorted; for example, 0x468 is
    /// 1128, which lies below the 0x578 before it.
    /// </summary>
    internal enum MenuVSStd2K
    {
        ECMD_CHECK_ACCESSIBILITY = 331,
        ECMD_ADDWFCFORM = 406,
        ECMD_ADDUSERCONTROL = 412,
        ECMD_ADDCONTENTPAGE = 0x19d,
        ECMD_ADDTBXCOMPONENT = 0x1ba,
        ECMD_VIEWMARKUP = 0x1c1,
        ECMD_VIEWCOMPONENTDESIGNER = 0x1c9,
        ECMD_SETASSTARTPAGE = 0x44c,
        ECMD_STARTWEBADMINTOOL = 0x578,
        cmdidOpenInFormView = 0x661,
        cmdidOpenInCodeView = 0x662,
        cmdidLocalDataDetach = 0x468
    }

    internal enum MenuVSStd97
    {
        cmdidRename = 150,
        cmdidAddNewItem = 220,
        cmdidAddExistingItem = 244,
        cmdidSetStartupProject = 246,
        cmdidOpen = 261,
        cmdidViewForm = 332,
        cmdidViewCode = 333,
        cmdidPreviewInBrowser = 334,
        cmdidBrowseWith = 336,
        /// <summary>
        /// 0x15b is 347, which places it after cmdidBrowseWith at 336.
        /// </summary>
        cmdidToggleDesigner = 0x15b
    }

    internal enum MenuVSUIHierWindowCmds
    {
        UIHWCMDID_DoubleClick = 2,
        UIHWCMDID_EnterKey = 3
    }

    internal enum MenusIds
    {
        CommandTableID = 2,
        cmdidSLOpenInBlend = 100
    }
}
