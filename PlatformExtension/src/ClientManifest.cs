using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace PlatformExtension
{
    /// <summary>
    /// ClientManifest provide utility methods to modify Client Manager Source of Truth
    /// The data structure is saved in IE native code ClientDataDictionary
    /// </summary>
    public static class ClientManifest
    {

        #region Element Name

        public const string Hash = "Hash";
        public const string Quota = "Quota";
        public const string LowPlatformVersion = "PlatformLowVersion";
        public const string HighPlatformVersion = "PlatformHighVersion";
        public const string VersionElement = "Version";
        public const string EnabledElement = "Enabled";
        public const string AppMajorElementName = "Applications";
        public const string ToolbarElement = "Toolbar";
        public const string AppElementName = "Application";
        public const string Locale = "Locale";
        public const string Brand = "Brand";
        public const string Dist = "Dist";
        public const string UiRank = "UiRank";
        public const string NameElement = "Name";
        public const string PathElement = "Path";
        public const string ProtectedElement = "Protected";
        public const string LanguageAgnosticElement = "LanguageAgnostic";
        public const string XAPElement = "XAP";
        public const string ComponentElement = "ComponentType";
        public const string CustomDllElement = "CustomDll";
        #endregion


        #region Error Message

        private const string ErrorSameApp = "Client app with same name detected";
        private const string ErrorNullEmptyString = "Passed in arguements are null or empty string";
        #endregion

        #region Public Methods
        /// <summary>
        /// Parse CM into a list of Client data structure, if the instance is
        /// called first time, we would populate 
        /// </summary>
        /// <param name="streamR">Source of information</param>
        /// <param name="xmlData">XElement created from streamR</param>
        /// <returns>Dictionary containing key value pair of app name and </returns>
        public static Dictionary<string, ClientData> PopulateClientDataStructure(Stream streamR, out XElement xmlData)
        {
            Dictionary<string, ClientData> clientAppDict = new Dictionary<string, ClientData>();

            if (streamR == null)
            {
                throw new ArgumentNullException();
            }

            // The XML is loaded from the stream as it stands and is not rewound first; the caller
            // gets the tree back for a later UpdateDataStream.
            xmlData = XElement.Load(streamR);

            if (!xmlData.HasElements)
            {
                throw new ArgumentException();
            }

            XElement rootElement = xmlData.Element(AppMajorElementName);

            // A missing Applications element throws a NullReferenceException here instead of the
            // XmlException below.
            XElement toolbar = rootElement.Element(ToolbarElement);
            if (toolbar == null)
            {
                // This should not happen.  We should alert user and revert the manifest back
                // to the past version
                throw new XmlException();
            }

            // A duplicate name or a bad attribute in any Application element stops the whole
            // parse, so nothing partial is returned.
            foreach (XElement app in toolbar.Elements(AppElementName))
            {
                ClientManifest.ParseClientApp(app,clientAppDict);
            }

            return clientAppDict;
        }

        /// <summary>
        /// Write the dictionary into the xml element
        /// </summary>
        /// <param name="rootElement">Root xml node element</param>
        /// <param name="clientAppDict">client dictionary collection</param>
        public static void UpdateDataStream(XElement rootElement, Dictionary<string, ClientData> clientAppDict)
        {
            XElement appMajorElement = rootElement.Element(AppMajorElementName);

            XElement toolbarElement = appMajorElement.Element(ToolbarElement);

            // Remove all nodes under toolbar includes sub nodes, including text nodes
            toolbarElement.RemoveNodes();

            foreach (ClientData clientData in clientAppDict.Values)
            {
                InsertElement(toolbarElement, clientData);
            }
        }

        /// <summary>
        /// Parse client app node in CM and add to dictionary 
        /// </summary>
        /// <param name="clientAppDict">client dictionary collection to add to</param>
        /// <param name="app">app xml node</param>
        /// <returns>client data</returns>
        public static ClientData ParseClientApp(XElement app, Dictionary<string, ClientData> clientAppDict)
        {
            if (app == null || clientAppDict == null)
            {
                throw new ArgumentNullException(ErrorNullEmptyString);
            }

            // Missing string attributes come back as null and are then rejected by the ClientData
            // constructor.
            string name = (string)app.Attribute(NameElement);
            string path = (string)app.Attribute(PathElement);
            // Version verify and create version is done in clientdata constructor
            string version = (string)app.Attribute(VersionElement);
            string xap = (string)app.Attribute(XAPElement);
            string locale = (string)app.Attribute(Locale);
            string dist = (string)app.Attribute(Dist);
            string brand = (string)app.Attribute(Brand);
            // The explicit int conversions throw if Enabled, UiRank, LanguageAgnostic or Quota is
            // missing or not an integer. Any value other than 1 counts as false.
            bool enabled = (1 == (int)app.Attribute(EnabledElement));
            int uiRank = (int)app.Attribute(UiRank);
            bool languageAgnostic = (1 == (int)app.Attribute(LanguageAgnosticElement));
            string platformLowVersion = (string)app.Attribute(LowPlatformVersion);
            string platformHighVersion = (string)app.Attribute(HighPlatformVersion);
            int quota = (int)app.Attribute(Quota);

            List<ControlType> controlTypeList = ClientData.ParseControl((string)app.Attribute(ComponentElement));
            List<CustomDll> customDll = new List<CustomDll>();

            CustomDll dll;
            foreach (XElement scriptObject in app.Elements(CustomDllElement))
            {
                dll = new CustomDll((string)scriptObject.Attribute(NameElement), (string)scriptObject.Attribute(PathElement));
                customDll.Add(dll);
            }

            // There's no firendly way to verify if the version attribute is of correct
            // version number.  There's no symentic API under Version call, the constructor
            // simply call each component and verify.  
            if (clientAppDict.ContainsKey(name) == true)
            {
                throw new XmlException(ErrorSameApp);
            }
            else
            {
                // Create a client data and add to client app dictionnary
                ClientData clientData = new ClientData(
                                                      name,
                                                      version,
                                                      path,
                                                      xap,
                                                      uiRank,
                                                      locale,
                                                      brand,
                                                      dist,
                                                      enabled,
                                                      customDll,
                                                      languageAgnostic,
                                                      platformLowVersion,
                                                      platformHighVersion,
                                                      controlTypeList,
                                                      quota
                                                      );

                clientAppDict.Add(name, clientData);
                return clientData;
            }
        }

        /// <summary>
        /// Build the element based on the client data
        /// </summary>
        /// <param name="xmlNode">Node to append to</param>
        /// <param name="clientData">Client data structure</param>
        public static void InsertElement(XElement xmlNode, ClientData clientData)
        {
            List<XElement> customDllEntryList = new List<XElement>();
            foreach (CustomDll customDll in clientData.CustomDLL)
            {
                customDllEntryList.Add(
                                       new XElement(
                                                    CustomDllElement,
                                                    new XAttribute(NameElement, customDll.Name),
                                                    new XAttribute(PathElement, customDll.Path),
                                                    new XAttribute(Hash, string.Empty)
                                                   )
                                      );
            }

            StringBuilder componentType = new StringBuilder();
            ControlType type;
            int compEntry;
            // Joins the codes with commas and no trailing comma, for example "T,F" for Task and
            // Flyout, so ParseControl can read them back.
            for (compEntry = 0; compEntry < clientData.ControlTypes.Count; compEntry++)
            {
                type = clientData.ControlTypes[compEntry];
                componentType.Append(ClientData.ControlTypeToString(type));
                if ((compEntry + 1) < clientData.ControlTypes.Count)
                {
                    componentType.Append(",");
                }
            }

            xmlNode.Add(
                        new XElement(
                                     AppElementName,
                                     new XAttribute(Brand, clientData.Brand),
                                     new XAttribute(UiRank, clientData.UiRank.ToString(CultureInfo.InvariantCulture)),
                                     new XAttribute(Dist, clientData.Dist),
                                     new XAttribute(EnabledElement, clientData.Enabled ? "1" : "0"),
                                     new XAttribute(Locale, clientData.Locale),
                                     new XAttribute(NameElement, clientData.Name),
                                     new XAttribute(PathElement, clientData.Path),
                                     new XAttribute(VersionElement, clientData.Version),
                                     new XAttribute(XAPElement, clientData.XAP),
                                     new XAttribute(LanguageAgnosticElement, clientData.LanguageAgnostic ? "1" : "0"),
                                     new XAttribute(LowPlatformVersion, clientData.PlatformLowVersion.ToString()),
                                     new XAttribute(HighPlatformVersion, clientData.PlatformHighVersion.ToString()),
                                     new XAttribute(ComponentElement, componentType.ToString()),
                                     new XAttribute(Quota, clientData.Quota.ToString(CultureInfo.InvariantCulture)),
                                     new XAttribute(Hash, string.Empty),
                                     customDllEntryList
                        )
                    );
        }
        #endregion
    }
}
