/*
 * Supports the watermark application: it resolves folders and file paths, persists the settings,
 * keeps a rotating log, registers the executable for startup and reports user, host, date and IP
 * details. Settings go from WatermarkSettings to XML through SerializeObject, then to hex through
 * CipherEncryptionHelper.Encrypt, then to ASCII bytes in the config file; ReadSettingFromFile
 * walks back along that path and creates defaults when no file exists. The static IsUserTempMode
 * flag decides where that file lives, so it must be set before the first read or write. The flag
 * and the serializer cache are shared by every Helper instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Drawing;
using Microsoft.Win32;

namespace WatermarkHelper
{
    public class Helper
    {
        #region Properties

        /// <summary>
        /// Holds one XmlSerializer per type, because building one is costly. Both SerializeObject
        /// and DeSerializeObject look it up and fill it only while locking this static dictionary,
        /// since Dictionary does not support concurrent writes.
        /// </summary>
        private static Dictionary<Type, XmlSerializer> _serializer = new Dictionary<Type, XmlSerializer>();

        /// <summary>
        /// Stays null until a caller assigns IsUserTempMode. The public getter reads null as false,
        /// so by default the executable's folder is used.
        /// </summary>
        private static bool? _isUserTempMode { get; set; }
        public static bool IsUserTempMode
        {
            get { return _isUserTempMode ?? false; }
            set { _isUserTempMode = value; }
        }

        public static string ApplicationName
        {
            get
            {
                return "WelnetorWatermark";
            }
        }

        public static string ApplicationEXEName
        {
            get
            {
                return "WelnetorWatermark.exe";
            }
        }

        public static string DefaultPassword
        {
            get
            {
                return "<default-password>";
            }
        }

        public static string DialogHeader
        {
            get
            {
                return "Welnetor Watermark";
            }
        }

        public static string ConfigFileName
        {
            get
            {
                return "Watermarksettings.conf";
            }
        }

        public string batFileName
        {
            get
            {
                return "Watermark.bat";
            }
        }
        
        /// <summary>
        /// Gives the folder of the assembly that contains Helper, taken from its file location.
        /// GetEXEPath, the shipped config copy and the non-user-mode logo path all resolve against
        /// it.
        /// </summary>
        public static string AppliactionDirectory
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }

        /// <summary>
        /// Gives a folder named after ApplicationName under the folder named by the PUBLIC
        /// environment variable, created on first use. WriteLog keeps Log.txt here, and each line
        /// records the user name, so entries from different accounts can share one file.
        /// </summary>
        public static string CommmonDirectory
        {
            get
            {
                var _commonDirectory = Path.Combine(Environment.GetEnvironmentVariable("PUBLIC"), ApplicationName);
                if (!Directory.Exists(_commonDirectory))
                    Directory.CreateDirectory(_commonDirectory);
                return _commonDirectory;
            }
        }

        /// <summary>
        /// Gives a per-user folder under the roaming ApplicationData path, created on demand.
        /// GetImagePath maps the %temp% token to the same ApplicationData root, so the default logo
        /// path written in user mode resolves into this folder.
        /// </summary>
        public static string UserTempDirectory
        {
            get
            {
                var _userTempDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ApplicationName);
                if (!Directory.Exists(_userTempDir))
                    Directory.CreateDirectory(_userTempDir);
                return _userTempDir;
            }
        }


        /// <summary>
        /// Picks the settings folder from IsUserTempMode. If creating the per-user folder throws,
        /// it falls back to the executable's folder instead of failing.
        /// </summary>
        public static string GetDirectory
        {
            get
            {
                string _getDirectory = string.Empty;
                try
                {
                    if (IsUserTempMode)
                        _getDirectory = UserTempDirectory;
                    else
                        _getDirectory = AppliactionDirectory;
                }
                catch
                {
                    _getDirectory = AppliactionDirectory;
                }
                return _getDirectory;
            }
        }

        public static string GetConfigFilePath
        {
            get
            {
                return System.IO.Path.Combine(GetDirectory, ConfigFileName);
            }
        }

        /// <summary>
        /// Wrapping the combined path in a Uri and taking LocalPath yields a normalised local file
        /// path. The startup methods store this value in the Run key.
        /// </summary>
        public string GetEXEPath
        {
            get
            {
                return new Uri(Path.Combine(AppliactionDirectory, ApplicationEXEName)).LocalPath;
            }
        }

        public string GetDate
        {
            get { return DateTime.Now.ToShortDateString(); }
        }

        public string GetHotsName
        {
            get { return Dns.GetHostName(); }
        }

        /// <summary>
        /// Returns the first IPv4 address that DNS reports for this host, or an empty string when
        /// no network is available. If the lookup fails, or FirstOrDefault finds no IPv4 entry so
        /// ToString throws on null, the catch logs the exception and returns an empty string.
        /// </summary>
        public string GetIpAddress
        {
            get
            {
                try
                {
                    if (NetworkInterface.GetIsNetworkAvailable())
                    {
                        var host = Dns.GetHostEntry(Dns.GetHostName());
                        return host.AddressList.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork).ToString();
                    }
                    return string.Empty;
                }
                catch (Exception ex)
                {
                    this.WriteException("Exception in GetIpAddress", ex);
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Adds or removes the executable, named by ApplicationEXEName, under the machine-wide Run
        /// key, which starts it at sign-in for all users. Opening that key for writing needs
        /// administrative rights. The resulting exception is logged and rethrown only when
        /// throwException is true. DeleteValue gets false, so removing an absent value does
        /// nothing.
        /// </summary>
        public void SetStartupForAllUsers(bool chkStartUp, bool throwException)
        {
            try
            {
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
                {
                    if (chkStartUp)
                        rk.SetValue(Helper.ApplicationEXEName, GetEXEPath);
                    else
                        rk.DeleteValue(Helper.ApplicationEXEName, false);
                }
            }
            catch (Exception ex)
            {
                this.WriteException("Exception in SetStartupForCurrentUsers", ex);
                if (throwException)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Works like SetStartupForAllUsers but under the current user's Run key, which needs no
        /// elevation and affects only the signed-in account.
        /// </summary>
        public void SetStartupForCurrentUsers(bool chkStartUp,bool throwException)
        {
            try
            {
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
                {
                    if (chkStartUp)
                        rk.SetValue(Helper.ApplicationEXEName, GetEXEPath);
                    else
                        rk.DeleteValue(Helper.ApplicationEXEName, false);
                }
            }
            catch (Exception ex)
            {
                this.WriteException("Exception in SetStartupForCurrentUsers", ex);
                if (throwException)
                {
                    throw;
                }
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Serializes pObject to XML with no declaration and no namespace attributes, which is the
        /// text Encrypt receives when settings are saved. objType defaults to the runtime type;
        /// with a null pObject and no objType, GetType throws.
        /// </summary>
        public string SerializeObject(object pObject, Type objType = null)
        {
            try
            {
                if (objType == null)
                    objType = pObject.GetType();
                
                lock(_serializer)
                {
                    // When the type is missing, FirstOrDefault returns a default KeyValuePair
                    // whose Value is null, and that null triggers creating and caching a
                    // serializer.
                    var serializer = _serializer.Where(k => k.Key == objType).FirstOrDefault().Value;
                    if(serializer == null)
                    {
                        serializer = new XmlSerializer(objType);
                        _serializer.Add(objType, serializer);
                    }
                    
                    // Mapping an empty prefix to an empty namespace stops the xsi and xsd
                    // namespace declarations from being written on the root element.
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    ns.Add("", "");
                    StringBuilder sb = new StringBuilder();
                    XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
                    xmlWriterSettings.OmitXmlDeclaration = true;
                    using (XmlWriter xmlWriter = XmlWriter.Create(sb, xmlWriterSettings))
                    {
                        serializer.Serialize(xmlWriter, pObject, ns);
                        return sb.ToString();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Turns XML from SerializeObject back into an object of objType, reusing the cached
        /// serializer. Malformed XML makes the serializer throw InvalidOperationException, which
        /// reaches the caller; ReadSettingFromFile relies on this to reach its plain-text fallback.
        /// </summary>
        public object DeSerializeObject(string r_strXML, Type objType)
        {
            object returnObject = null;
            try
            {
                using (StringReader reader = new StringReader(r_strXML))
                {
                    lock(_serializer)
                    {
                        var serializer = _serializer.Where(k => k.Key == objType).FirstOrDefault().Value;
                        if (serializer == null)
                        {
                            serializer = new XmlSerializer(objType);
                            _serializer.Add(objType, serializer);
                        }
                        returnObject = serializer.Deserialize(reader);
                    }
                }
                return returnObject;
            }
            catch (Exception)
            {
                throw;
            }
        }
       
        public static string GetCurrentUserName()
        {
            try
            {
                return WindowsIdentity.GetCurrent().Name;
            }
            catch 
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Turns a stored image path into a usable one. The literal %temp% token becomes the
        /// roaming ApplicationData folder, not the system temp folder, and any other %VAR% is
        /// expanded from the environment. For example, %temp%\App\Logo.png becomes
        /// &lt;ApplicationData&gt;\App\Logo.png. A null path throws inside the try, and null comes
        /// back unchanged.
        /// </summary>
        public static string GetImagePath(string path)
        {
            string imagePath = path;
            try
            {
                if (path.Contains("%temp%"))
                {
                    imagePath = path.Replace("%temp%", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)));
                }

                else if (path.Contains("%"))
                {
                    imagePath = Environment.ExpandEnvironmentVariables(path);
                }
            }
            catch
            {
            }
            return imagePath;
        }

        /// <summary>
        /// Loads the settings. If the config file is missing, it first copies the one shipped
        /// beside the executable, or else writes defaults through GetDefaultSettings, and then
        /// reads the file. The normal content is hex ciphertext, which is decrypted and
        /// deserialized. If that throws, the first line is deserialized as plain XML, so
        /// unencrypted settings on one line still load. Errors from the fallback reach the caller.
        /// </summary>
        public WatermarkSettings ReadSettingFromFile()
        {
            WatermarkSettings settings = new WatermarkSettings();
            try
            {

                string configFilePath = new Uri(GetConfigFilePath).LocalPath;
                FileInfo fi = new FileInfo(configFilePath);
                if (!File.Exists(configFilePath))
                {
                    // After a fresh install the user may not have a conf file yet, so copy it from the exe folder
                    string origSettingFile = System.IO.Path.Combine(Helper.AppliactionDirectory, Helper.ConfigFileName);
                    if (File.Exists(origSettingFile))
                    {
                        try
                        {
                            File.Copy(origSettingFile, configFilePath);
                            fi = new FileInfo(configFilePath);
                        }
                        catch (Exception ex)
                        {
                            this.WriteException("Error while coping file from exe location to user app data", ex);
                            // GetDefaultSettings writes a config file at this same path through
                            // WriteSettingInFile, so the read below finds it. The empty argument
                            // selects DefaultPassword.
                            GetDefaultSettings("");
                        }
                    }
                    else
                    {
                        GetDefaultSettings("");
                    }

                }

                try
                {
                    using (FileStream fs = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read))
                    {
                        // Read can return fewer bytes than asked for, so the loop keeps reading
                        // until it returns 0, and r ends as the count actually read. The int cast
                        // limits the file to int.MaxValue bytes.
                        int length = (int)fs.Length;
                        byte[] bytes = new byte[length];
                        int r = 0; int n;
                        while ((n = fs.Read(bytes, r, length - r)) > 0)
                        {
                            r += n;
                        }
                        // WriteSettingInFile stores the hex text as ASCII bytes, so ASCII decoding
                        // restores the exact string Encrypt produced.
                        string value = ASCIIEncoding.ASCII.GetString(bytes, 0, r);

                        string decryptedData = CipherEncryptionHelper.Decrypt(value);
                        settings = (WatermarkSettings)DeSerializeObject(decryptedData, typeof(WatermarkSettings));
                    }
                }
                catch
                {
                    // Only the first line is used, so the plain XML must sit on it. An empty file
                    // throws IndexOutOfRangeException here.
                    string[] settingstxt = File.ReadAllLines(configFilePath);
                    settings = (WatermarkSettings)DeSerializeObject(settingstxt[0], typeof(WatermarkSettings));
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return settings;
        }

        /// <summary>
        /// Saves the settings: it stamps a new LastUpdatedToken, serializes to XML, encrypts to hex
        /// and writes the hex as ASCII bytes in place of any earlier file. The token assignment
        /// changes the object passed in. A success line is logged afterwards, and exceptions reach
        /// the caller.
        /// </summary>
        public void WriteSettingInFile(WatermarkSettings settings)
        {
            try
            {
                // A fresh Guid on every save means that two saves of identical settings still
                // produce different XML and so different ciphertext.
                settings.LastUpdatedToken = Guid.NewGuid();
                string xmlData = this.SerializeObject(settings, typeof(WatermarkSettings));
                string configFilePath = new Uri(GetConfigFilePath).LocalPath;
                FileInfo fi = new FileInfo(configFilePath);
                // A missing file may also mean a missing folder, so the folder is created first.
                // An existing file is deleted, although FileMode.Create below would also truncate
                // it.
                if (!fi.Exists)
                {
                    Directory.CreateDirectory(fi.Directory.FullName);
                }
                else
                    File.Delete(configFilePath);

                using (FileStream fs = new FileStream(fi.FullName, FileMode.Create, FileAccess.Write))
                {
                    string encrypted = CipherEncryptionHelper.Encrypt(xmlData);
                    byte[] bytes= ASCIIEncoding.ASCII.GetBytes(encrypted);
                    {
                        UTF8Encoding encoding = new UTF8Encoding(false);
                        StreamWriter sw = new StreamWriter(fs, encoding);

                        // The StreamWriter's encoding plays no part, because the already encoded
                        // bytes go straight to its base stream. Closing the writer also closes fs.
                        sw.BaseStream.Write(bytes, 0, bytes.Length);
                        sw.Flush();
                        sw.Close();
                        fs.Close();
                    }
                }
                this.WriteLog("Watermark settings updated successfully.");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds a complete default WatermarkSettings and saves it with WriteSettingInFile,
        /// overwriting the current file. A null or empty password selects DefaultPassword. Before
        /// saving, it makes sure the logo file exists and extracts the embedded copy when it is
        /// missing.
        /// </summary>
        public void GetDefaultSettings(string password="")
        {
            try
            {
                this.WriteLog("In get defautl settings");
                WatermarkSettings setting = new WatermarkSettings();
                setting.Height = 250;
                setting.Width = 600;
                setting.NoOfSqaureOfTiles = 1;
                // In user mode, the image path is stored with the %temp% token and resolved later
                // by GetImagePath. Otherwise it is an absolute path beside the executable.
                if (IsUserTempMode)
                    setting.WatermarkImagePath = "%temp%\\WelnetorWatermark\\Logo.png";
                else
                    setting.WatermarkImagePath = Path.Combine(AppliactionDirectory, "Logo.png");

                if (!System.IO.File.Exists(Helper.GetImagePath(setting.WatermarkImagePath)))
                {
                    SaveDefaultImage(Helper.GetImagePath(setting.WatermarkImagePath));
                }

                setting.TextInfo  = new TextProperties();
                setting.TextInfo.WatermarkText = "Welnetor Confidential";
                setting.TextInfo.Position = TextPosition.Top;
                setting.TextInfo.FontSize = 20;
                setting.TextInfo.Color = ConsoleColor.Gray.ToString();
                setting.TextInfo.FontName = "Courier New";
                setting.RotationAngle = 0;
                setting.Opacity = 0.1;
                if(string.IsNullOrEmpty(password))
                setting.Password = DefaultPassword;
                else
                    setting.Password = password;
                setting.ContentAlignment = ContentAlignment.BottomRight;
                setting.LastUpdatedToken = Guid.NewGuid();
                setting.SessionType = SessionType.All;
                setting.RunMode = RunMode.AllUsers;
                setting.AppStartEnbled = true;
                setting.ShowImage = true;
                setting.AutoRect = false;
                setting.AspectRatio = true;
                this.WriteSettingInFile(setting);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the embedded Logo.png resource to path. If the resource name does not match, the
        /// stream is null and nothing is written. Any save error, such as a missing folder, is
        /// logged instead of thrown.
        /// </summary>
        public static void SaveDefaultImage(string path)
        {
            try
            {
                System.Reflection.Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                using (Stream myStream = myAssembly.GetManifestResourceStream("WatermarkHelper.Resources.Logo.png"))
                {
                    if (myStream != null)
                    {
                        using (Bitmap b = new Bitmap(myStream))
                        {
                            b.Save(path);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                new Helper().WriteException("Error in creating default image",ex);
            }
        }

        #endregion

        /// <summary>
        /// Each get reads and decrypts the whole config file, and may create default settings when
        /// none exists. Each set does a full read-modify-write through WriteSettingInFile, which
        /// also renews LastUpdatedToken.
        /// </summary>
        public string Password
        {
            get
            {
                WatermarkSettings setting = this.ReadSettingFromFile();
                string password = string.Empty;
                if (setting != null)
                    password = setting.Password;
                return password;
            }
            set
            {
                try
                {
                    WatermarkSettings setting = this.ReadSettingFromFile();
                    if (setting != null)
                    {
                        setting.Password = value;
                        this.WriteSettingInFile(setting);
                    }
                }
                catch
                {
                    throw;
                }
            }
        }

        #region Log

        /// <summary>
        /// Appends a timestamped line, tagged with the Windows user name, to Log.txt in the public
        /// folder, then rotates the file once it reaches 524380 bytes. Every exception is
        /// swallowed, so a logging failure never reaches the caller.
        /// </summary>
        public void WriteLog(string msg)
        {
            try
            {
                string userName = GetCurrentUserName();
                var log = $"[{DateTime.Now}] [{userName}] {msg}";
                string logpath = System.IO.Path.Combine(CommmonDirectory, "Log.txt");

                using (StreamWriter w = new StreamWriter(logpath, true))
                {
                    w.WriteLine(log);
                }

                try
                {
                    var info = new FileInfo(logpath);
                    if (info.Exists && (info.Length >= 524380))
                    {
                        // Renaming the log with the yyyyMMddHHmmss stamp turns Log.txt into Log
                        // followed by 14 digits and .txt, and the next entry starts a fresh
                        // Log.txt.
                        var newLogpath = logpath.Replace(".txt", DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt");
                        if (System.IO.File.Exists(newLogpath))
                            System.IO.File.Delete(newLogpath);
                        System.IO.File.Move(logpath, newLogpath);
                        if(System.IO.File.Exists(logpath))
                            System.IO.File.Delete(logpath);

                        try
                        {
                            var directory = new DirectoryInfo(info.DirectoryName);
                            if(directory != null)
                            {
                                // Keeps the five files whose names sort last and deletes the rest.
                                // The stamps run from year down to second, so name order is time
                                // order and the five newest archives survive; the live Log.txt was
                                // just moved and is not among them. Failures here are ignored.
                                var logs = directory.GetFiles("Log*");
                                if(logs != null && logs.Count() > 5)
                                {
                                    var oldFiles = logs.OrderByDescending(x => x.Name).Skip(5).ToList();
                                    foreach(var file in oldFiles)
                                    {
                                        file.Delete();
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Flattens the exception into one log line with its message, stack trace and first inner
        /// message, or NA when there is none; deeper inner exceptions are not recorded. A null ex
        /// throws inside the try and is swallowed.
        /// </summary>
        public void WriteException(string title, Exception ex)
        {
            try
            {
                this.WriteLog($"{title}. Message: {ex.Message}, Trace {ex.StackTrace}, InnerMessage: {(ex.InnerException == null ? "NA" : ex.InnerException.Message)}");
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region ContentAlignment

        /// <summary>
        /// Returns the position of e in Enum.GetValues, which lists members in ascending value
        /// order. For ContentAlignment, TopLeft gives 0 and BottomRight (1024) gives 8. A combined
        /// flag value that is not a single member gives -1.
        /// </summary>
        public int GetIndex(ContentAlignment e)
        {
            return Array.IndexOf(Enum.GetValues(e.GetType()), e);
        }

        #endregion
    }// end of class Helper
}// end of namespace WatermarkHelper
