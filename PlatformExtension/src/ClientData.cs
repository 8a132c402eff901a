using System;
using System.Collections.Generic;

namespace PlatformExtension
{
    /// <summary>
    /// ClientData holds system environment data per application.
    /// _name (string) - Name of Application
    /// _version (Version) - Version of Application
    /// _platformLowVersion(Version) - Expected low platform version
    /// _platformHighVersion(Version) - Expected high platform version
    /// _path (string) - path within install folder location of component files 
    /// _xap (string) - file name of xap (signed .zip)
    /// _uiRank (int) - Order of t-bar appearance
    /// _enabled (bool) - whether app should appear on start page
    /// _locale (string) - Locale of app
    /// _brand (string) - Brand of user
    /// _dist (string) - Distribution constant
    /// _customDLL (List)- List of custom dll information
    /// _languageAgnostic (bool) - If the dll is language agnostic
    /// _controlType (List) - List of control type
    /// _quota (int) - Quota for isolated storage 
    /// _id (Guid) - Unique identifier of application housing this struct
    /// _component (PlatformComponent) - main entry into app        
    /// </summary>
    public class ClientData
    {
        /// <summary>
        /// Short codes used in the ComponentType attribute of the manifest, which is a
        /// comma-separated list such as "T,F,SI". Both conversion methods below must stay in step
        /// with them.
        /// </summary>
        private const string Task = "T";
        private const string Dummy = "D";
        private const string Jewel = "J";
        private const string Flyout = "F";
        private const string Search = "S";
        private const string Pane = "P";
        private const string SignIn = "SI";
        private const string FirstRun = "FR";
        private const string Options = "O";
        private const string Security = "SE";

        private const string ErrorNullEmptyString = "Passed in arguements are null or empty string";

        /// <summary>
        /// Name of the application
        /// </summary>
        private string name;

        /// <summary>
        /// Version of the application
        /// </summary>
        private Version version;

        /// <summary>
        /// Relative path of application htm (task and dummy only) within 
        /// App manager folder the component folder is placed in.
        /// </summary>
        private string path;

        /// <summary>
        /// xap name with extension
        /// </summary>
        private string xap;

        /// <summary>
        /// order of appearance of the control
        /// </summary>
        private int uiRank;

        /// <summary>
        /// Should the item appear on the page
        /// </summary>
        private bool enabled;

        /// <summary>
        /// locale of the application
        /// </summary>
        private string locale;

        /// <summary>
        /// Brand of application
        /// </summary>
        private string brand;

        /// <summary>
        /// distribution affiliate code
        /// </summary>
        private string dist;

        /// <summary>
        /// List of custom DLLs
        /// </summary>
        private List<CustomDll> customDLL;

        /// <summary>
        /// Whether the resource dll is language agnostic.  True is no language specified
        /// in the file path, false if language specified
        /// </summary>
        private bool languageAgnostic;

        /// <summary>
        /// Defines minimum required platform version the app can run with.
        /// </summary>
        private Version platformLowVersion;

        /// <summary>
        /// Define the highest platform version the app can run with.
        /// </summary>
        private Version platformHighVersion;

        /// <summary>
        /// A Guid that identifies this application.
        /// </summary>
        private Guid id;

        /// <summary>
        /// The entry point for the application, or an object of type PlatformComponent.
        /// </summary>
        private PlatformComponentBase component;

        /// <summary>
        /// Defines the type of component the app is.
        /// </summary>
        private List<ControlType> controlType;

        /// <summary>
        /// Size of quota in Kb 
        /// </summary>
        private int quota;

        /// <summary>
        /// Constructor.  fields are not null.  This constructor should not
        /// be used as <see cref="ClientDataDictionary.AddClientApp"/> does the construction
        /// validity check.
        /// </summary>
        /// <param name="name">app name</param>
        /// <param name="version">version as in major.minor.build.revision</param>
        /// <param name="path">Path to component files</param>
        /// <param name="xap">file name of xap including extension</param>
        /// <param name="uiRank">rank of control</param>
        /// <param name="locale">app locale</param>
        /// <param name="brand">app brand</param>
        /// <param name="dist">app dist</param>
        /// <param name="enabled">app enabled</param>
        /// <param name="customDll">list containing custom dlls</param>
        /// <param name="languageAgnostic">if the dll is language agnostic</param>
        /// <param name="platformLowVersion">minimum platform version required</param>
        /// <param name="platformHighVersion">Maximum platform version</param>
        /// <param name="controlType">List of control type</param>
        /// <param name="quota">quota in kb</param>
        internal ClientData(
                            string name,
                            string version,
                            string path,
                            string xap,
                            int uiRank,
                            string locale,
                            string brand,
                            string dist,
                            bool enabled,
                            List<CustomDll> customDll,
                            bool languageAgnostic,
                            string platformLowVersion,
                            string platformHighVersion,
                            List<ControlType> controlType,
                            int quota
                          )
        {
            // Every string argument must be non-empty. A failure throws ArgumentNullException with
            // the message text passed as the parameter name.
            bool isName = string.IsNullOrEmpty(name);
            bool isVer = string.IsNullOrEmpty(version);
            bool isLocale = string.IsNullOrEmpty(locale);
            bool isBrand = string.IsNullOrEmpty(brand);
            bool isDist = string.IsNullOrEmpty(dist);
            bool isPath = string.IsNullOrEmpty(path);
            bool isXap = string.IsNullOrEmpty(xap);
            bool isLow = string.IsNullOrEmpty(platformLowVersion);
            bool isHigh = string.IsNullOrEmpty(platformHighVersion);

            if (isName || isVer || isLocale || isBrand || isDist || isPath || isXap || isLow || isHigh)
            {
                throw new ArgumentNullException(ErrorNullEmptyString);
            }

            this.name = name;
            this.version = new Version(version);
            this.uiRank = uiRank;
            this.path = path;
            this.xap = xap;
            this.locale = locale;
            this.dist = dist;
            this.brand = brand;
            this.enabled = enabled;
            // The lists are stored as given, not copied, so changes the caller makes later show up
            // here. They may also be null, unlike through the CustomDLL setter.
            this.customDLL = customDll;
            this.languageAgnostic = languageAgnostic;
            this.platformLowVersion = new Version(platformLowVersion);
            this.platformHighVersion = new Version(platformHighVersion);
            this.controlType = controlType;
            this.quota = quota;
        }

        /// <summary>
        /// Unlike Version, these platform version setters accept null.
        /// </summary>
        public Version PlatformLowVersion
        {
            get
            {
                return this.platformLowVersion;
            }

            set
            {
                this.platformLowVersion = value;
            }
        }

        public int Quota
        {
            get
            {
                return this.quota;
            }

            set
            {
                this.quota = value;

            }
        }
        public Version PlatformHighVersion
        {
            get
            {
                return this.platformHighVersion;
            }

            set
            {
                this.platformHighVersion = value;
            }
        }

        /// <summary>
        /// Name getter
        /// </summary>
        public String Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Custom DLL Setter and Getter
        /// </summary>
        public List<CustomDll> CustomDLL
        {
            get
            {
                return this.customDLL;
            }

            set
            {
                // The setter rejects null, but the constructor does not check customDll.
                if (value == null)
                {
                    throw new ArgumentException();
                }

                this.customDLL = value;
            }

        }
            
        /// <summary>
        /// version setter and getter
        /// </summary>
        public Version Version
        {
            get
            {
                return this.version;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentException();
                }

                this.version = value;
            }

        }

        /// <summary>
        /// path getter and setter
        /// </summary>
        public String Path
        {
            get
            {
                return this.path;
            }

            set
            {
                CheckStringNull(value);
                this.path = value;
            }
        }

        /// <summary>
        /// xap getter and setter
        /// </summary>
        public String XAP
        {
            get
            {
                return this.xap;
            }

            set
            {
                CheckStringNull(value);
                this.xap = value;
            }
        }

        /// <summary>
        /// uirank getter and setter
        /// </summary>
        public int UiRank
        {
            get
            {
                return this.uiRank;
            }

            set
            {
                this.uiRank = value;
            }
        }

        /// <summary>
        /// enabled getter and setter
        /// </summary>
        public bool Enabled
        {
            get
            {
                return this.enabled;
            }

            set
            {
                this.enabled = value;
            }
        }

        /// <summary>
        /// Locale getter and setter
        /// </summary>
        public String Locale
        {
            get
            {
                return this.locale;
            }

            set
            {
                CheckStringNull(value);
                this.locale = value;
            }
        }

        /// <summary>
        /// Brand getter and setter
        /// </summary>
        public String Brand
        {
            get
            {
                return this.brand;
            }

            set
            {
                CheckStringNull(value);
                this.brand = value;
            }
        }

        public bool LanguageAgnostic
        {
            get
            {
                return this.languageAgnostic;
            }

            set
            {
                this.languageAgnostic = value;
            }
        }
        
        /// <summary>
        /// Dist Getter and Setter
        /// </summary>
        public String Dist
        {
            get
            {
                return this.dist;
            }

            set
            {
                CheckStringNull(value);
                this.dist = value;
            }
        }

        /// <summary>
        /// Id getter and setter
        /// </summary>
        public Guid Id
        {
            get
            {
                return this.id;
            }

            set
            {
                this.id = value;
            }
        }

        /// <summary>
        /// Component getter and setter
        /// </summary>
        public PlatformComponentBase Component
        {
            get
            {
                return this.component;
            }

            set
            {
                this.component = value;
            }
        }

        public List<ControlType> ControlTypes
        {
            get
            {
                return this.controlType;
            }

            set
            {
                this.controlType = value;
            }
        }

        /// <summary>
        /// Called by PlatformExtensionComponent, passed to IE native code.
        /// This means that at least the appmanager component was confirmed by
        /// IE to be able to make this call since the method can only be called
        /// in an AppManager component.
        /// 
        /// If an app is not created return null, app not created does not mean
        /// app can be modified after returned.  AppSecTables should ensure 
        /// access control, though javascript mishapping should not cause any
        /// destructive behavior.
        /// </summary>
        /// <returns>a new Client used by ClientDataDictionary in IE native code or null
        /// if it is not the app manager which called the API.
        /// </returns>
        public static ClientData CreateClientDataObject(
                           Guid guid,
                           string name,
                           string version,
                           string path,
                           string xap,
                           int uiRank,
                           string locale,
                           string brand,
                           string dist,
                           bool enabled,
                           List<CustomDll> customDll,
                           bool languageAgnostic,
                           string platformLowVersion,
                           string platformHighVersion,
                           List<ControlType> controlType,
                           int quota
                            )
        {
            ClientData clientData = null;
            // Only a caller whose component is named "AppManager" gets an object back; any other
            // caller gets null. An unknown guid fails inside GetComponentData before this
            // comparison.
            if ("AppManager" == PlatformApplicationBase.Current.GetComponentData(guid).Name)
            {
                clientData = new ClientData(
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
                                            controlType, 
                                            quota
                                           );
            }

            return clientData;
        }

        /// <summary>
        /// Returns null for a value with no code; InsertElement would then append nothing for that
        /// entry, leaving an empty item between the commas.
        /// </summary>
        public static string ControlTypeToString(ControlType control)
        {
            switch (control)
            {
                case ControlType.Flyout:
                    {
                        return ClientData.Flyout;
                    }
                case ControlType.Jewel:
                    {
                        return ClientData.Jewel;
                    }
                case ControlType.Panel:
                    {
                        return ClientData.Pane;
                    }
                case ControlType.Task:
                    {
                        return ClientData.Task;
                    }
                case ControlType.Search:
                    {
                        return ClientData.Search;
                    }
                case ControlType.SignIn:
                    {
                        return ClientData.SignIn;
                    }
                case ControlType.FirstRun:
                    {
                        return ClientData.FirstRun;
                    }
                case ControlType.Options:
                    {
                        return ClientData.Options;
                    }
                case ControlType.Security:
                    {
                        return ClientData.Security;
                    }
                case ControlType.Dummy:
                    {
                        return ClientData.Dummy;
                    }
                default:
                    {
                        return null;
                    }
            }
        }

        /// <summary>
        /// The reverse of ControlTypeToString. An unknown code throws with the code itself as the
        /// message, and so does null.
        /// </summary>
        public static ControlType StringToControlType(string control)
        {
            switch (control)
            {
                case ClientData.Flyout:
                    {
                        return ControlType.Flyout;
                    }
                case ClientData.Jewel:
                    {
                        return ControlType.Jewel;
                    }
                case ClientData.Pane:
                    {
                        return ControlType.Panel;
                    }
                case ClientData.Task:
                    {
                        return ControlType.Task;
                    }
                case ClientData.Search:
                    {
                        return ControlType.Search;
                    }
                case ClientData.SignIn:
                    {
                        return ControlType.SignIn;
                    }
                case ClientData.FirstRun:
                    {
                        return ControlType.FirstRun;
                    }
                case ClientData.Options:
                    {
                        return ControlType.Options;
                    }
                case ClientData.Security:
                    {
                        return ControlType.Security;
                    }
                case ClientData.Dummy:
                    {
                        return ControlType.Dummy;
                    }
                default:
                    {
                        throw new System.InvalidOperationException(control);
                    }
            }
        }

        /// <summary>
        /// Shallow copy: the list is new, but it holds the same CustomDll instances. Throws if
        /// CustomDLL is null.
        /// </summary>
        public static List<CustomDll> CopyCustomDll(ClientData client)
        {
            List<CustomDll> customDllList = new List<CustomDll>();
            foreach (CustomDll customDll in client.CustomDLL)
            {
                customDllList.Add(customDll);
            }

            return customDllList;
        }

        /// <summary>
        /// Empty items are dropped and duplicates kept only once, so "T,,F,T" gives Task and
        /// Flyout. Items are not trimmed, so " F" throws. A null string throws before splitting.
        /// </summary>
        public static List<ControlType> ParseControl(string type)
        {
            List<ControlType> controlList = new List<ControlType>();
            string[] controlTypeArray = type.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            ControlType controlType;
            foreach (string component in controlTypeArray)
            {
                controlType = StringToControlType(component);

                if (!controlList.Contains(controlType))
                {
                    controlList.Add(controlType);
                }
            }

            return controlList;
        }

        /// <summary>
        /// Sorts by UiRank in ascending order. The subtraction assumes the ranks are far enough
        /// from the int limits not to overflow.
        /// </summary>
        public static int Compare(ClientData x, ClientData y)
        {
            return x.uiRank - y.uiRank;
        }

        private static void CheckStringNull(string checkString)
        {
            if (string.IsNullOrEmpty(checkString))
            {
                throw new ArgumentException();
            }
        }
    }
}
