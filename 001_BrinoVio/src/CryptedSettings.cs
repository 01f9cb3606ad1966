/*
 * Holds the application's settings as mostly string-valued properties, with flags kept as the text
 * "True" or "False", plus three string lists. GoToDefault fills in the defaults and creates the
 * lists; Save needs those lists to exist because it serializes each one by its runtime type. Save
 * builds an XML document with one element per setting under a DirectTakeConfig root and overwrites
 * Settings.dtc in a BrinoVio folder under the common application data directory. IsTest, IsCheck
 * and Premium are not written by Save.
 */
using System;

namespace BrinoVio
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Windows;
    using System.Xml;
    using System.Xml.Serialization;
    
    public class CryptedSettings
    {
        public string IsTest { get; set; }

        public string IsCheck { get; set; }

        public List<string> LastTabs { get; set; }

        /// <summary>
        /// A plain public field rather than a property; Save does not write it.
        /// </summary>
        public string Splitter = "#$/?";

        public List<string> Templates { get; set; }

        public List<string> UrlHistory { get; set; }

        public string VideoFormatIndex { get; set; }

        public string AudioFormatIndex { get; set; }

        public string IsMuted { get; set; }

        public string IsRenaming { get; set; }

        public string IsLastTabs { get; set; }

        public string NoSignalImage { get; set; }

        public string IsPausePlaylistOnSwitch { get; set; }

        public string IsAction { get; set; }

        public string ActionTarget { get; set; }

        public string IsSyncStop { get; set; }

        public string CreateVirtualDevices { get; set; }

        public string Use10bit { get; set; }

        public bool Premium { get; set; }

        public string IsCC { get; set; }

        public string Language { get; set; }

        public string DefaultBG { get; set; }

        public string ModalMultiView { get; set; }

        public string CloseOnLastTab { get; set; }

        public string DefaultRenderer { get; set; }

        public string AskAboutOverlay { get; set; }

        /// <summary>
        /// Resets every setting except IsTest and IsCheck, and replaces the three lists with new
        /// empty ones.
        /// </summary>
        public void GoToDefault()
        {
            this.Premium = false;
            this.CloseOnLastTab = "False";
            this.Use10bit = "False";
            this.CreateVirtualDevices = "True";
            this.IsSyncStop = "False";
            this.ActionTarget = "";
            this.IsAction = "";
            this.IsPausePlaylistOnSwitch = "False";
            this.NoSignalImage = "";
            this.IsLastTabs = "True";
            this.IsRenaming = "False";
            this.IsMuted = "False";
            this.AudioFormatIndex = "1";
            this.VideoFormatIndex = "15";
            this.IsCC = "False";

            this.UrlHistory = new List<string>();
            this.Templates = new List<string>();
            this.LastTabs = new List<string>();

            // Follows the current culture's name, such as "en-US".
            this.Language = CultureInfo.CurrentCulture.ToString();
            this.DefaultBG = "colorbars-ntsc";
            // The default renderer is the text of the localized NoOutput resource.
            this.DefaultRenderer = Properties.Resources.NoOutput;
            this.ModalMultiView = "True";
            this.AskAboutOverlay = "True";
        }

        internal void Save()
        {
            XmlDocument cfgDoc = new XmlDocument();

            // The root is added first; every setting below becomes one child element of it, in a
            // fixed order.
            cfgDoc.AppendChild(cfgDoc.CreateElement("DirectTakeConfig"));
            XmlElement el;
            // DocumentElement is the root just appended, so this branch runs every time.
            if (cfgDoc.DocumentElement != null)
            {
                // Each scalar setting becomes an element named after its property, with the value
                // as its text.
                el = (XmlElement)cfgDoc.DocumentElement.AppendChild(cfgDoc.CreateElement("IsPausePlaylistOnSwitch"));
                el.InnerText = this.IsPausePlaylistOnSwitch;

                el = (XmlElement)cfgDoc.DocumentElement.AppendChild(cfgDoc.CreateElement("ActionTarget"));
                el.InnerText = this.ActionTarget;

                el = (XmlElement)cfgDoc.DocumentElement.AppendChild(cfgDoc.CreateElement("UrlHistory"));
                // The list is serialized as a complete XML document into a string and stored as
                // escaped text inside the element, not as nested elements. A null list throws at
                // GetType.
                System.IO.StringWriter writer = new System.IO.StringWriter();
                XmlSerializer urlSer = new XmlSerializer(this.UrlHistory.GetType());
                urlSer.Serialize(writer, this.UrlHistory);
                el.InnerText = writer.ToString();

                el = (XmlElement)cfgDoc.DocumentElement.AppendChild(cfgDoc.CreateElement("VideoFormatIndex"));
                el.InnerText = this.VideoFormatIndex;

                el = (XmlElement)cfgDoc.DocumentElement.AppendChild(cfgDoc.CreateElement("LastTabs"));
                // A fresh writer for each list keeps the lists' XML from running together.
                writer = new System.IO.StringWriter();
                XmlSerializer lastTabSer = new XmlSerializer(this.LastTabs.GetType());
                lastTabSer.Serialize(writer, this.LastTabs);
                el.InnerText = writer.ToString();

                el = (XmlElement)cfgDoc.DocumentElement.AppendChild(cfgDoc.CreateElement("IsAction"));
                el.InnerText = this.IsAction;

                el = (XmlElement)cfgDoc.DocumentElement.AppendChild(cfgDoc.CreateElement("Templates"));
                writer = new System.IO.StringWriter();
                XmlSerializer templateSer = new XmlSerializer(this.Templates.GetType());
                templateSer.Serialize(writer, this.Templates);
                el.InnerText = writer.ToString();

                el = (XmlElement)cfgDoc.DocumentElement.AppendChild(cfgDoc.CreateElement("IsRenaming"));
                el.InnerText = this.IsRenaming;

                el = (XmlElement)cfgDoc.DocumentElement.AppendChild(cfgDoc.CreateElement("IsCC"));
                el.InnerText = this.IsCC;

                el = (XmlElement)cfgDoc.DocumentElement.AppendChild(cfgDoc.CreateElement("Use10bit"));
                el.InnerText = this.Use10bit;

                el = (XmlElement)cfgDoc.DocumentElement.AppendChild(cfgDoc.CreateElement("NoSignalImage"));
                el.InnerText = this.NoSignalImage;

                el = (XmlElement)cfgDoc.DocumentElement.AppendChild(cfgDoc.CreateElement("CreateVirtualDevices"));
                el.InnerText = this.CreateVirtualDevices;

                el = (XmlElement)cfgDoc.DocumentElement.AppendChild(cfgDoc.CreateElement("IsMuted"));
                el.InnerText = this.IsMuted;

                el = (XmlElement)cfgDoc.DocumentElement.AppendChild(cfgDoc.CreateElement("IsSyncStop"));
                el.InnerText = this.IsSyncStop;

                el = (XmlElement)cfgDoc.DocumentElement.AppendChild(cfgDoc.CreateElement("IsLastTabs"));
                el.InnerText = this.IsLastTabs;

                el = (XmlElement)cfgDoc.DocumentElement.AppendChild(cfgDoc.CreateElement("AudioFormatIndex"));
                el.InnerText = this.AudioFormatIndex;

                el = (XmlElement)cfgDoc.DocumentElement.AppendChild(cfgDoc.CreateElement("Language"));
                el.InnerText = this.Language;

                el = (XmlElement)cfgDoc.DocumentElement.AppendChild(cfgDoc.CreateElement("DefaultBG"));
                el.InnerText = this.DefaultBG;

                el = (XmlElement)cfgDoc.DocumentElement.AppendChild(cfgDoc.CreateElement("ModalMultiView"));
                el.InnerText = this.ModalMultiView;

                el = (XmlElement)cfgDoc.DocumentElement.AppendChild(cfgDoc.CreateElement("CloseOnLastTab"));
                el.InnerText = this.CloseOnLastTab;

                el = (XmlElement)cfgDoc.DocumentElement.AppendChild(cfgDoc.CreateElement("DefaultRenderer"));
                el.InnerText = this.DefaultRenderer;

                el = (XmlElement)cfgDoc.DocumentElement.AppendChild(cfgDoc.CreateElement("AskAboutOverlay"));
                el.InnerText = this.AskAboutOverlay;
            }

            // The folder sits under the machine-wide application data directory; the path used is
            // whatever StaticClass.CheckDir returns for it.
            string pathStr = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "BrinoVio");
            pathStr = StaticClass.CheckDir(pathStr);

            string path = Path.Combine(pathStr, "Settings.dtc");
            // Writes the whole document, replacing any earlier file; I/O errors reach the caller.
            File.WriteAllText(path, cfgDoc.OuterXml);
        }
    }
}
