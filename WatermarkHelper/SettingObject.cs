/*
 * Defines the settings tree that Helper serializes with XmlSerializer and stores encrypted.
 * WatermarkSettings holds layout, display and startup options and embeds a TextProperties for the
 * caption. XmlSerializer writes enum members by name and each property as an element of the same
 * name, so renaming either stops existing config files from loading that value.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace WatermarkHelper
{
    #region Enums

    public enum TextPosition
    {
        Top = 0,
        Bottom = 1,
    }

    /// <summary>
    /// Each row of the grid has its own group of bits (1–4, 16–64 and 256–1024), matching the
    /// numbering of System.Drawing.ContentAlignment. With Flags, a combined value serializes as
    /// space-separated member names.
    /// </summary>
    [Flags]
    public enum ContentAlignment
    {
        TopLeft = 1,
        TopCenter = 2,
        TopRight = 4,
        MiddleLeft = 16,
        MiddleCenter = 32,
        MiddleRight = 64,
        BottomLeft = 256,
        BottomCenter = 512,
        BottomRight = 1024
    }

    public enum RunMode
    {
        None = 0,
        CurrentUser = 1,
        AllUsers = 2
    }

    public enum SessionType
    {
        All = 0,
        RDP = 1,
        Console = 3
    }

    public enum FontStyle
    {
       Regular = 0,
       Bold = 1,
       Italic = 2,
       Underline = 4,
       Strikeout = 8
    }

    public enum RemoteLaunchType
    {
        All = 0,
        Desktop = 1,
        ShellApp = 2,
    }

    #endregion

    #region Class


    public class WatermarkSettings
    {
        #region Properties

        /// <summary>
        /// Helper.WriteSettingInFile replaces this with a new Guid on every save.
        /// </summary>
        public Guid LastUpdatedToken { get; set; }

        public TextProperties TextInfo { get; set; }

        public bool ShowUserName { get; set; }

        public bool ShowDate { get; set; }

        public bool ShowHostName { get; set; }

        public bool ShowIpaddress { get; set; }

        public string WatermarkImagePath { get; set; }

        public int NoOfSqaureOfTiles { get; set; }

        public int Height { get; set; }

        public int Width { get; set; }

        public int RotationAngle { get; set; }

        public double Opacity { get; set; }

        public ContentAlignment ContentAlignment { get; set; }

        public bool AutoRect { get; set; }

        public RunMode RunMode { get; set; }

        public bool AppStartEnbled { get; set; }

        public SessionType SessionType { get; set; }
       
        public string CurrentUserName { get; set; }

        public string Password { get; set; }

        public bool ShowImage { get; set; }

        public bool AspectRatio { get; set; }

        public RemoteLaunchType RemoteType { get; set; }

        #endregion
    }

    public class TextProperties
    {
        #region Properties

        public string FontName { get; set; }

        public float FontSize { get; set; }

        public FontStyle FontStyle { get; set; }

        public TextPosition Position { get; set; }

        public string WatermarkText { get; set; }

        /// <summary>
        /// Holds a colour name as a string; the defaults store the ConsoleColor name Gray.
        /// </summary>
        public string Color { get; set; }
       
        #endregion

    }
    #endregion
}
