/*
 * Runs one maintenance pass for the integrated backup agent. ExecuteD2DRoutine runs under
 * ExecuteLock on the single shared instance. It reloads the installed version and settles any
 * pending reboot. Then, as the tri-state Enabled setting says, it either validates, downloads and
 * installs or patches the product before maintaining branding, license and profile, or it
 * uninstalls the product. Each step records its outcome as an installation status and a per-action
 * message, and later steps read that persisted status to decide whether to run, so the call order
 * matters. Installers run under an impersonated user, and each pass ends by reporting a changed
 * component version.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using dradaria.agent.framework;
using dradaria.agent.framework.util;
using dradaria.agent.framework.Communication.DataStructures;
using System.Collections.Generic;
using System.Diagnostics;
namespace dradaria.agent.IntegratedBackupMaintenance
{
    ///<summary>
    /// This is a Singletone class which will create one instance at a time for all the other agent threads. 
    /// Singletone method used to control the Integrated Backup Install/Uninstall from a single execution point 
    /// to avoid Multi Processing by the agent multiple threads.
    ///</summary>
    public class IntegratedBackupClient
    {

        #region Variables
        /// <summary>
        /// Shared by every method here and handed to each manager, evaluator and launcher this
        /// class creates. It is built for typeof(IntegratedBackupMaint), so its entries carry that
        /// type's logger name rather than this class's.
        /// </summary>
        private static framework.AgentLog Logger = new framework.AgentLog(log4net.LogManager.GetLogger(typeof(IntegratedBackupMaint)));
        /// <summary>
        /// Marked volatile so that a thread reading it outside the lock in Instance sees a fully
        /// constructed object. It works together with syncRoot for double-checked creation.
        /// </summary>
        private static volatile IntegratedBackupClient instance;
        /// <summary>
        /// Locked only by the Instance getter, and only while the single instance is still null.
        /// </summary>
        private static Object syncRoot = new Object();
        /// <summary>
        /// Taken in InitializeD2DManager around the registry read and the writes to
        /// InstalledVersionInfo, so that two threads cannot interleave a half-updated product and
        /// update version.
        /// </summary>
        private object StatusLock = new Object();
        /// <summary>
        /// Rebuilt on every pass by InitializeD2DManager. It serves the older profile path, frozen
        /// handling, the admin connection test and the remote path checks, so no connection state
        /// carries over between passes through this field.
        /// </summary>
        private IntegratedBackupD2DClient.IntegratedBackupD2DManager D2DClientObj;
        /// <summary>
        /// Rebuilt on every pass alongside D2DClientObj. In the shown code it is used only for
        /// validateConfig, submitProfile and the cloud test on the newer profile path.
        /// </summary>
        private IntegratedBackupD2D17Client.IntegratedBackupD2D17Manager D2D17ClientObj;
        /// <summary>
        /// Set by Validate_Download_Install from the evaluator on each pass that reaches that
        /// check, and then passed to BrandingManager.MaintainBranding later in the same pass. It
        /// stays false until the first check runs. UnInstallD2D uses a local variable of the same
        /// name and leaves this field alone.
        /// </summary>
        private bool InstalledByBranovik;
        /// <summary>
        /// Refreshed from the registry by InitializeD2DManager at the start of each pass. The
        /// evaluator, the installer and patch downloads, the uninstall gate and the component
        /// report all read it, so these steps see the version as it was when the pass began.
        /// </summary>
        private D2DInstalledVersionInfo InstalledVersionInfo = new D2DInstalledVersionInfo();
        internal const string OLFCompresedFileName = "IBConfig.zip";
        internal const string BackupManagerTypeName = "BackupManager";
        /// <summary>
        /// Key under which both ValidateInstallationParameters methods store their credential and
        /// destination messages. It is cleared again when validation passes, or when
        /// Validate_Download_Install finds that no install action is needed.
        /// </summary>
        internal const string InitialValidation_State = "InitialValidation";
        internal const string D2DServiceName = "CASAD2DWebSvc";
        private BrandingManager BrandingManagerObj;
        private framework.util.OneDeepComplexTConfig componentUpdateData;
        /// <summary>
        /// Passed to IntegratedBackupDownloader.GetD2DFD to select a file description. Installer is
        /// used for the main installer's failure message and Update for the patch's, together with
        /// a platform of "x64", "x86" or "All".
        /// </summary>
        public enum FileId
        {
            Installer
            , Update
            , Config
        };
        private string LastComponentStatusUpdateValue = "0.0.0.0";
        /// <summary>
        /// Serializes the body of ExecuteD2DRoutine across agent threads. The first manifest
        /// re-cache runs before this lock is taken.
        /// </summary>
        private object ExecuteLock = new Object();
        private const string KBLinkMessage = "Please see KBA #11001 in the N-central online documentation.";
        #endregion

        #region Constructors

        /// <summary>
        /// Private, so the only way to get an object is through Instance.
        /// </summary>
        private IntegratedBackupClient() { }

        ///<summary>		
        ///  It protects the Singletone object from being instatiate by other users.	
        ///  If the Singletone Object has already created it will return that object.
        ///</summary>	
        public static IntegratedBackupClient Instance
        {
            // The outer null check avoids taking the lock once the object exists. The inner check
            // stops two threads that both saw null from each creating an object.
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // Only the first thread to enter the lock creates the object; a thread
                        // that was waiting finds it already set and leaves it as is.
                        if (instance == null)
                            instance = new IntegratedBackupClient();
                    }
                }
                return instance;
            }
        }
        #endregion

        #region Public
        ///<summary>
        /// It is used for identifying the installer file name correspondit to the 32 bit and 64 bit and return accordingly.
        ///<summary>/
        public static string InstallerFileName
        {
            get
            {
                // Picked by bitness. The same name is used for the extracted installer in
                // IntegratedBackupDir and for its copy in the impersonated user's folder, so it
                // must match what the zip from InstallerZIPFileName contains.
                if (ApplianceConfig.Instance.Is64Bit)
                    return "CA ArcServe D2D Setup for x64.exe";
                return "CA ArcServe D2D Setup for x86.exe";
            }
        }

        ///<summary>
        /// It is used for identifying the installer zip file name correspondit to the 32 bit and 64 bit and return accordingly.
        ///<summary>/
        public static string InstallerZIPFileName
        {
            get
            {
                // DownLoadFilesMain extracts IntegratedBackupDir plus this name into
                // IntegratedBackupDir itself. There InstallD2DMain then expects InstallerFileName.
                if (ApplianceConfig.Instance.Is64Bit)
                    return "CA_ArcServe_D2D_Setup_for_x64.zip";
                return "CA_ArcServe_D2D_Setup_for_x86.zip";
            }
        }

        ///<summary>
        /// It is the main calling agent code for Integrated Backup Maintenance. It will be called from agent maintenance cycle.
        ///<summary>/
        public void ExecuteD2DRoutine()
        {
            // Every exception in the pass is caught and logged below, so a failure ends only this
            // pass. The installation status keeps whatever value was last written before the
            // failure.
            try
            {
                // Refreshes the cached file information before the lock is taken.
                // InitializeD2DManager refreshes it again once inside the lock.
                IntegratedBackupDownloader.Instance.ReCacheGenericFileInfo();
                lock (ExecuteLock)
                {
                    if (Logger.IsInfoEnabled) Logger.InfoFormat("ExecuteD2DRoutine Started - Current Status: {0}", IntegratedBackupConfig.Instance.InstallationStatus); //
                    componentUpdateData = new framework.util.OneDeepComplexTConfig("IntegratedBackup");
                    // Must come first: it reloads InstalledVersionInfo and builds the managers and
                    // the branding object that every later step dereferences.
                    InitializeD2DManager();
                    // Runs before the enabled check. If a previous pass left a reboot-needed
                    // status and the machine has since restarted, this moves the status on through
                    // SetCurrentStatus, so the RebootRequired check in Validate_Download_Install
                    // no longer blocks work.
                    RebootHandler();
                    // The ids 1 to 7 mark fixed checkpoints. The log therefore shows which branch
                    // ran and the status after each step.
                    LogCurrentStatus("1");
                    //Must go before DOwnload&Install 
                    if (IntegratedBackupConfig.Instance.Enabled == TriState.TrueState)
                    {
                        // Returns true only when no install action is needed, or when one is
                        // needed but AllowUpgrade is off. A pass that actually downloads and
                        // installs returns false, so branding, license and profile wait for a
                        // later pass.
                        if (Validate_Download_Install())
                        {
                            LogCurrentStatus("2");
                            // Returns true only on the pass that first handles the frozen flag,
                            // and that pass skips the three apply steps. On later passes it
                            // returns false, and ApplyLicense and ApplyConfig check Frozen
                            // themselves.
                            if (!FrozenLicenseHandler())
                            {
                                // The three steps below each go on only when the status is
                                // Installed. A status changed by an earlier step therefore also
                                // stops the steps after it.
                                MaintainBranding();
                                LogCurrentStatus("3");
                                ApplyLicense();
                                LogCurrentStatus("4");
                                ApplyConfig();
                                LogCurrentStatus("5");
                            }//if (!FrozenLicenseHandler())
                        }//if(Validate_Download_Install())
                    }
                    else if (IntegratedBackupConfig.Instance.Enabled == TriState.FalseState)
                    {
                        //Un-install
                        UnInstallD2D();
                        // Logged after UnInstallD2D returns. The status may be NotInstalled,
                        // Uninstalling, UninstallingRebootRequired, UninstallationFailed or
                        // Unknown. It is unchanged when the stored product version has a major
                        // part of 0, because then nothing is attempted.
                        LogCurrentStatus("6");
                    }
                    else
                    {
                        // With Enabled unknown, nothing is installed or removed, but the component
                        // version report below still runs.
                        if (Logger.IsInfoEnabled) Logger.Info("ExecuteD2DRoutine - D2D Enabled status is: UNKNOWN. Skip Install&Uninstall ");
                        LogCurrentStatus("7");
                    }

                    // Runs on every branch, still inside ExecuteLock, so the report uses the
                    // InstalledVersionInfo loaded at the start of this pass.
                    SendComponentStatusUpdate_IfRequired();
                    if (Logger.IsInfoEnabled) Logger.InfoFormat("ExecuteD2DRoutine Completed - Current Status: {0}", IntegratedBackupConfig.Instance.InstallationStatus); //
                }
            }//try
            catch (Exception Ex)
            {
                // The exception text goes only to the log; no per-action message or status is
                // written here.
                if (Logger.IsErrorEnabled) Logger.ErrorFormat("ExecuteD2DRoutine -  Exception:{0}", Ex);
            }
        }//public void ExecuteD2DRoutine()
        #endregion

        #region Download & Install/Uninstall
        ///<summary>
        /// This method will initialize the D2D manager. 
        ///<summary>/
        private void InitializeD2DManager()
        {
            // Refreshed again so that downloader lookups made later in the pass use the current
            // manifest.
            IntegratedBackupDownloader.Instance.ReCacheGenericFileInfo();
            // New managers are created on every pass. Any connection or profile state they hold
            // starts fresh each time.
            D2DClientObj = new IntegratedBackupD2DClient.IntegratedBackupD2DManager(Logger);
            D2D17ClientObj = new IntegratedBackupD2D17Client.IntegratedBackupD2D17Manager(Logger);
            D2DInstalledVersionInfo myVersionInfo;
            lock (StatusLock)
            {
                // The registry supplies both the product version and the update version. Both are
                // copied into the shared field below while StatusLock is still held.
                myVersionInfo = IntegratedBackupMaintUtility.GetVersionFromRegistry();

                if (Logger.IsInfoEnabled) Logger.InfoFormat("ProductVersion: {0} ,UpdateVersion: {1}", myVersionInfo.ProductVersion, myVersionInfo.UpdateVersion);
                InstalledVersionInfo.ProductVersion = new Version(myVersionInfo.ProductVersion.ToString() + ".0");
                InstalledVersionInfo.UpdateVersion = myVersionInfo.UpdateVersion;

                if (InstalledVersionInfo.ProductVersion.Major < 1)
                {
                    IntegratedBackupConfig.Instance.InstalledComponentVersion = "0.0.0.0";
                    IntegratedBackupErrorManager.Instance.ClearError(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.ApplyBranding.ToString());
                    IntegratedBackupErrorManager.Instance.ClearError(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.ApplyingConfig.ToString());
                    IntegratedBackupErrorManager.Instance.ClearError(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.ApplyLicense.ToString());
                }
            }//lock(StatusLock)
            // Created after the lock and used by the installer unzip, the OEM extraction in
            // InstallD2DMain and MaintainBranding.
            BrandingManagerObj = new BrandingManager(Logger);
        }
        ///<summary>
        /// This method will start the actual job.
        /// This will validate.
        /// Download the Installers, 
        /// Validate the Installer, 
        /// Will perform Install / Un-install accordingly.
        ///<summary>/
        /// <returns>true/false</returns>
        ///<exception>any exception will route to caller</exception>
        private bool Validate_Download_Install()
        {
            // A true result tells ExecuteD2DRoutine that it may go on to branding, license and
            // profile. Every failure, and every pass that actually installs, returns false.
            try
            {
                //1 clear uninstalling error msg if we are in this method
                IntegratedBackupErrorManager.Instance.ClearError(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Uninstalling.ToString());
                #region Reboot Check

                // RebootHandler has already run this pass. If the status is still a reboot state,
                // the machine has not restarted since the reboot was recorded, so nothing is
                // downloaded.
                if (RebootRequired())
                {
                    if (Logger.IsInfoEnabled) Logger.InfoFormat("Current Status is: {0}. Skip Download & Install", IntegratedBackupConfig.Instance.InstallationStatus.ToString());
                    return false;
                }
                #endregion Reboot Check
                // Check for version of appliance
                Version myApplianceVersionMinimum = new Version("9.5.1.0");
                // An appliance version that Version cannot parse throws here, and the catch below
                // turns that into false.
                Version myApplianceVersionToCompareWith = new Version(framework.ApplianceConfig.Instance.ApplianceVersion);
                if (myApplianceVersionToCompareWith >= myApplianceVersionMinimum)
                {
                    if (ValidateInstallationParameters17() == false)
                        return false;
                }
                else
                {
                    if (ValidateInstallationParameters() == false)
                        return false;
                }
                // Built from the version loaded this pass. Its answers decide the action, the
                // ownership flag and whether the system meets the requirements.
                InstallOrUpgradeEvaluator installOrUpgradeEvaluator = new InstallOrUpgradeEvaluator(Logger, InstalledVersionInfo);
                // Stored in the field so that MaintainBranding can use it later in this same pass.
                InstalledByBranovik = installOrUpgradeEvaluator.IsBranovikD2DInstalled();
                // "NONE", compared without regard to case, means nothing to install. Any other
                // value is passed unchanged to DownLoadFiles and InstallD2D, where "MAININSTALLER"
                // selects the full installer and anything else selects the patch.
                string ActionRequired = installOrUpgradeEvaluator.ActionRequired();
                if (!ActionRequired.Equals("NONE", StringComparison.OrdinalIgnoreCase))
                {
                    // When upgrades are not allowed, only a warning is logged. The method then
                    // falls through to return true, so the existing installation still gets
                    // branding, license and profile.
                    if (IntegratedBackupConfig.Instance.AllowUpgrade)
                    {
                        // No sense downloading the installer if target system is not licensed
                        // to receive installer - it will just be removed after install anyway
                        if (!installOrUpgradeEvaluator.SystemRequirementsMatched())
                        {
                            // Stops before downloading when the system does not meet the
                            // requirements. The status is left as it was.
                            return false;
                        }
                        else
                        {
                            // Installs only after a successful download or unzip. RebootHandler
                            // runs right after, so a reboot-needed exit code can trigger a reboot
                            // in this same pass.
                            if (DownLoadFiles(ActionRequired))
                            {
                                InstallD2D(ActionRequired);
                                RebootHandler();
                            }
                        }
                        // Reached whether or not the download and install succeeded. Config steps
                        // are deferred until a later pass finds that no action is needed.
                        return false;
                    }
                    else
                    {
                        if (Logger.IsWarnEnabled) Logger.WarnFormat("Updgrade/Update not allowed :  IntegratedBackupConfig.Instance.AllowUpgrade: {0}", IntegratedBackupConfig.Instance.AllowUpgrade);
                    }
                }
                else
                {
                    //Clear any existing errors - because no need of download or install
                    IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.Installed);
                    // The status has just been moved to Installed. Old download, install and
                    // validation messages are cleared because nothing remains to fetch or run.
                    IntegratedBackupErrorManager.Instance.ClearError(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Downloading.ToString());
                    IntegratedBackupErrorManager.Instance.ClearError(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Installing.ToString());
                    IntegratedBackupErrorManager.Instance.ClearError(IntegratedBackupClient.InitialValidation_State);

                }
                // Reached both when no action is needed and when upgrades are not allowed.
                installOrUpgradeEvaluator.SetNCentralExpectedVersionParsed();
                return true;
            }//try
            catch (Exception Ex)
            {
                // Any exception, including a null profile object met during validation, ends the
                // method with false.
                if (Logger.IsErrorEnabled) Logger.ErrorFormat("Validate_Download_Install -  Exception:{0}", Ex);
                return false;
            }
        }//private bool Validate_Download_Install()
        /// <summary>
        /// It would validate the input parameters specified in the N-Central Integrated Backup Management.
        /// This would also take care of checks based on D2D 16 or D2D 17
        /// </summary>
        /// <returns>true/false</returns>
        private bool ValidateInstallationParameters17()
        {
            // Anything other than Seventeen, including the older version, goes to the older checks
            // unchanged.
            if (D2DClientFactory.Instance.GetSupportedVersion() != D2DClientFactory.SupportedVersion.Seventeen)
            {
                return ValidateInstallationParameters();
            }
            // Check for FAIL CONDITION
            if (string.IsNullOrEmpty(IntegratedBackupConfig.Instance.IntegratedBackupUser) || string.IsNullOrEmpty(IntegratedBackupConfig.Instance.IntegratedBackupPassword))
            {
                if (Logger.IsErrorEnabled) Logger.ErrorFormat("Installation Failed :  {0}", "Username OR Password is empty.");
                // Empty credentials stop installation. The localized message is stored under the
                // validation key and the status becomes InstallationFailed.
                IntegratedBackupErrorManager.Instance.SetErrorMessage(IntegratedBackupClient.InitialValidation_State, NLocalMsg.Get_Exception_String("D2D_BACKUP_ERROR_002"));
                IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.InstallationFailed);
                return false;
            }
            // The cast target is the newer profile type. If the object is null, the Destination
            // access below throws, and Validate_Download_Install's catch returns false.
            IntegratedBackupD2D17Client.IntegratedBackupD2D17Config D2DConfig = (IntegratedBackupD2D17Client.IntegratedBackupD2D17Config)IntegratedBackupMaint.Instance.IntegratedBackupD2DConfig17;

            // An empty destination always fails. The two branches differ only in the text stored:
            // a plain message for a profile destination and a localized one for a share
            // destination.
            if (string.IsNullOrEmpty(D2DConfig.BackupConfig.Destination))
            {
                if (D2DConfig.BackupConfig.UseProfileDestination)
                {
                    if (Logger.IsErrorEnabled) Logger.ErrorFormat("ValidateInstallationParameters17: Installation Failed :  {0} Using Profile Destination.", "Backup Destination is not set.");
                    IntegratedBackupErrorManager.Instance.SetErrorMessage(IntegratedBackupClient.InitialValidation_State, "Backup Destination is not set.");
                    IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.InstallationFailed);
                }
                else
                {
                    if (Logger.IsErrorEnabled)
                        Logger.ErrorFormat("ValidateInstallationParameters17: Installation Failed : {0} Using Backup Share Destination.", "Backup Destination is not set.");
                    IntegratedBackupErrorManager.Instance.SetErrorMessage(IntegratedBackupClient.InitialValidation_State, NLocalMsg.Get_Exception_String("D2D_BACKUP_ERROR_010"));
                    IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.InstallationFailed);
                }

                // Both empty-destination branches end here with false after setting
                // InstallationFailed.
                return false;
            }
            //Destination is set correctly
            IntegratedBackupErrorManager.Instance.ClearError(IntegratedBackupClient.InitialValidation_State);
            // Reached only with non-empty credentials and a non-empty destination. The validation
            // message has been cleared just before this.
            return true;
        }
        /// <summary>
        /// It would validate the input parameters specified in the N-Central Integrated Backup Management.
        /// </summary>
        /// <returns>true/false</returns>
        private bool ValidateInstallationParameters()
        {
            // Check for FAIL CONDITION
            if (string.IsNullOrEmpty(IntegratedBackupConfig.Instance.IntegratedBackupUser) || string.IsNullOrEmpty(IntegratedBackupConfig.Instance.IntegratedBackupPassword))
            {
                if (Logger.IsErrorEnabled) Logger.ErrorFormat("Installation Failed :  {0}", "Username OR Password is empty.");
                // Same credential rule as the newer validator: either value empty stops
                // installation with InstallationFailed.
                IntegratedBackupErrorManager.Instance.SetErrorMessage(IntegratedBackupClient.InitialValidation_State, NLocalMsg.Get_Exception_String("D2D_BACKUP_ERROR_002"));
                IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.InstallationFailed);
                return false;
            }
            // Reads the older profile object. A null object throws on the next line and is handled
            // by the caller's catch.
            IntegratedBackupD2DClient.IntegratedBackupD2DConfig D2DConfig = (IntegratedBackupD2DClient.IntegratedBackupD2DConfig)IntegratedBackupMaint.Instance.IntegratedBackupD2DConfig;

            // An empty destination fails with a message that depends on UseProfileDestination,
            // exactly as in ValidateInstallationParameters17.
            if (string.IsNullOrEmpty(D2DConfig.BackupConfig.Destination))
            {
                if (D2DConfig.BackupConfig.UseProfileDestination)
                {
                    if (Logger.IsErrorEnabled) Logger.ErrorFormat("Installation Failed :  {0} Useing Profile Destination.", "Backup Destination is not set.");
                    IntegratedBackupErrorManager.Instance.SetErrorMessage(IntegratedBackupClient.InitialValidation_State, "Backup Destination is not set.");
                    IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.InstallationFailed);
                }
                else
                {
                    if (Logger.IsErrorEnabled)
                        Logger.ErrorFormat("Installation Failed : {0} Useing Backup Share Destination.", "Backup Destination is not set.");
                    IntegratedBackupErrorManager.Instance.SetErrorMessage(IntegratedBackupClient.InitialValidation_State, NLocalMsg.Get_Exception_String("D2D_BACKUP_ERROR_010"));
                    IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.InstallationFailed);
                }

                // Returns false after recording the destination failure. The status has already
                // become InstallationFailed.
                return false;
            }
            //Destination is set correctly
            IntegratedBackupErrorManager.Instance.ClearError(IntegratedBackupClient.InitialValidation_State);
            // Only reached when credentials and destination are present. The validation message
            // has been cleared just before this.
            return true;
        }//public bool ValidateInstallationParameters()

        ///<summary>
        /// This method would take care of DOWNLOADING the MAIN INSTALLER setup from the list.
        ///<summary>/
        /// <returns>true/false</returns>
        private bool DownLoadFilesMain()
        {
            // Starts as NotRequired and is immediately overwritten by the download result.
            IntegratedBackupDownloadValidator.DownLoadStatus InstallerDownLoadStatus = IntegratedBackupDownloadValidator.DownLoadStatus.NotRequired;
            // Installing is set before the download. A failed download therefore leaves
            // Installing, with the error recorded under the Downloading action.
            IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.Installing);
            bool SkipUnzippingNow = false;

            // Passes the installed product version, the upgrade permission and the bitness. The
            // out flag reports whether a zip was fetched that has to be extracted below.
            InstallerDownLoadStatus = IntegratedBackupDownloadValidator.DownLoadInstallerFiles(
                InstalledVersionInfo.ProductVersion,
                IntegratedBackupConfig.Instance.AllowUpgrade,
                ApplianceConfig.Instance.Is64Bit,
                out SkipUnzippingNow
                );
            // Logs the out flag as returned, before any unzip decision.
            Logger.TraceFormat("Unzipping of the downloaded file is required: [ {0} ]", SkipUnzippingNow);

            // Only Failed stops here. NotRequired and successful results both go on to the unzip
            // step.
            if (InstallerDownLoadStatus == IntegratedBackupDownloadValidator.DownLoadStatus.Failed)
            {
                // The file description is looked up only to put its ResourcePath into the error
                // text. If there is no description, a fixed message is stored instead.
                FileDescription ResourceFile_FileDescription = IntegratedBackupDownloader.Instance.GetD2DFD(ApplianceConfig.Instance.Is64Bit ? "x64" : "x86", IntegratedBackupClient.FileId.Installer);
                if (ResourceFile_FileDescription is null)
                {
                    IntegratedBackupErrorManager.Instance.SetErrorMessage(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Downloading.ToString(), "Faild to download installer file.");
                }
                else
                {
                    // The message is the localized text 008, then the path, a space, the localized
                    // text 009 and the path again.
                    string ApplyErrorMsg = NLocalMsg.Get_Exception_String("D2D_BACKUP_ERROR_008") +  // Download of %1 failed.
                                            (ResourceFile_FileDescription.ResourcePath) + // %1
                                        " " +
                                        NLocalMsg.Get_Exception_String("D2D_BACKUP_ERROR_009") + //Please make sure that the UNC path %1 is available.
                                        (ResourceFile_FileDescription.ResourcePath) + // %1  
                                        "";
                    IntegratedBackupErrorManager.Instance.SetErrorMessage(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Downloading.ToString(), ApplyErrorMsg);
                }
                // A failed download returns false, so InstallD2D is not called this pass.
                return false;
            }//if (InstallerDownLoadStatus == IntegratedBackupDownloadValidator.DownLoadStatus.Failed)


            #region UNZIP NOW
            // Extraction errors are caught separately so that they are reported under Downloading
            // rather than as an unhandled exception.
            try
            {
                //if file downloaded .
                if (SkipUnzippingNow == true)
                {
                    // Extracts into IntegratedBackupDir, the same folder where InstallD2DMain
                    // later looks for InstallerFileName.
                    BrandingManagerObj.UnCompressOEM(IntegratedBackupDownloadValidator.IntegratedBackupDir + "\\" + IntegratedBackupClient.InstallerZIPFileName, IntegratedBackupDownloadValidator.IntegratedBackupDir);
                }
                else
                {
                    if (Logger.IsWarnEnabled) Logger.Warn("Not unzipping file because because different file format was downloaded.");
                }
            }
            catch (Exception UnZipEx)
            {
                // The message is stored under Downloading and false is returned, so no install is
                // attempted with a partly extracted installer.
                IntegratedBackupErrorManager.Instance.SetErrorMessage(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Downloading.ToString(), "Installer file Unzip Failed");
                if (Logger.IsErrorEnabled)
                    Logger.ErrorFormat("Installer file Unzip Failed. Exception: {0}", UnZipEx);
                return false;
            }
            #endregion UNZIP NOW
            // True means the installer is in place, either just extracted or left as downloaded.
            return true;
        }//private bool DownLoadFilesMain()

        /// <summary>
        /// This method would take care of DOWNLOADING the MAIN, HOTFIX or UPDATE setup from the list.
        /// </summary>
        /// <param name="Installertype">MAININSTALLER/UPDATE/HOTFIX</param>
        /// <returns>true/false</returns>
        private bool DownLoadFiles(string Installertype)
        {
            // The comparison ignores case. Any value other than MAININSTALLER, for example UPDATE
            // or HOTFIX, is downloaded as a patch.
            if (Installertype.Equals("MAININSTALLER", StringComparison.OrdinalIgnoreCase))
                return DownLoadFilesMain();

            // Handle both UPDATE and HOTFIX
            return DownloadPatchFile();
        }

        /// <summary>
        /// Checks whether this is a D2D17 version or D2D16 version
        /// </summary>
        /// <returns></returns>
        public bool IsD2D17Version()
        {
            // Re-reads the registry and re-caches the manifest on every call, independent of the
            // InstalledVersionInfo field. Callers that ask several times therefore repeat the
            // lookup each time.
            try
            {
                // Cache the manifest
                IntegratedBackupDownloader.Instance.ReCacheGenericFileInfo();

                // Find version of the installed product
                D2DInstalledVersionInfo myVersionInfo = IntegratedBackupMaintUtility.GetVersionFromRegistry();
                // This local has the same name as the field and hides it, so the field is not
                // touched here.
                D2DInstalledVersionInfo InstalledVersionInfo = new D2DInstalledVersionInfo();
                InstalledVersionInfo.ProductVersion = new Version(myVersionInfo.ProductVersion.ToString() + ".0");
                InstalledVersionInfo.UpdateVersion = myVersionInfo.UpdateVersion;

                // Find version of the first installer
                Version mySISVersion = IntegratedBackupDownloader.Instance.GetInstallerSISVersion(ApplianceConfig.Instance.Is64Bit);

                Version mySISInstallerToPreventFallBack = new Version("0.0.0.0");
                // The fixed version that both the installer version and the installed version are
                // compared with.
                Version mySISVersionD2D17 = GetD2D17VersionNumber();

                // Check if product version has been received
                if (InstalledVersionInfo.ProductVersion == mySISInstallerToPreventFallBack && mySISVersion == mySISVersionD2D17)
                {
                    // D2D not installed & D2D17 installer
                    Logger.TraceFormat("1: Managing D2D-17 version. Installed product version: {0}  SIS Version: {1}", InstalledVersionInfo.ProductVersion.ToString(), mySISVersion.ToString());
                    // For example, nothing installed and an installer version of 5.0.1897.0 gives
                    // true.
                    return true;
                }
                else if (InstalledVersionInfo.ProductVersion == mySISInstallerToPreventFallBack && mySISVersion != mySISVersionD2D17)
                {
                    //D2D not installed & D2D16 installer
                    Logger.TraceFormat("2: Managing D2D-16 version. Installed product version: {0}  SIS Version: {1}", InstalledVersionInfo.ProductVersion.ToString(), mySISVersion.ToString());
                    // Nothing installed and an installer of any other version, for example 4.x,
                    // gives false.
                    return false;
                }
                else if (InstalledVersionInfo.ProductVersion == mySISVersionD2D17)
                {
                    // D2D17 Installed
                    Logger.TraceFormat("3: Managing D2D-17 version. Installed product version: {0}  SIS Version: {1}", InstalledVersionInfo.ProductVersion.ToString(), mySISVersion.ToString());
                    // An installed version exactly equal to 5.0.1897.0 gives true whatever the
                    // installer version is.
                    return true;
                }
                else
                {
                    // D2D16 Installed
                    Logger.TraceFormat("4: Managing D2D-16 version. Installed product version: {0}  SIS Version: {1}", InstalledVersionInfo.ProductVersion.ToString(), mySISVersion.ToString());
                    // Any other installed version gives false, since the comparison above is for
                    // exact equality, not at-or-above.
                    return false;
                }
            }
            catch (Exception Ex)
            {
                // Any failure is logged and ends in false below, so the registry path, display
                // name and uninstall choices fall back to the older product.
                if (Logger != null && Logger.IsErrorEnabled) Logger.ErrorFormat(" *** ERROR *** Failed to Check if D2D-17 Version. Error: {0}", Ex.Message);
            }
            // Also the result after an exception.
            return false;
        }

        /// <summary>
        /// Get the D2D version number for 17. This will be the first installer as well.
        /// </summary>
        /// <returns>Version number of the product to be installed</returns>
        public Version GetD2D17VersionNumber()
        {
            try
            {
                // This is the version that IsD2D17Version compares against for exact equality.
                Version myVersion = new Version("5.0.1897.0");
                return myVersion;
            }
            catch (Exception Ex)
            {
                if (Logger != null && Logger.IsErrorEnabled) Logger.ErrorFormat(" *** ERROR *** Failed to get D2D-17 Version number. Error: {0}", Ex.Message);
            }
            // Returned only if building the version above throws.
            return new Version("0.0.0.0");
        }

        /// <summary>
        /// Get the registry location for Customization for 16/17.
        /// </summary>
        /// <returns>location of the Customization key</returns>
        public string GetCustomizationRegistryLocation()
        {
            // The path is relative. The caller chooses the hive to open it under.
            string myLocation = string.Empty;

            // Each call runs IsD2D17Version again, including its registry read and manifest
            // re-cache.
            if (IsD2D17Version())
            {
                // Key used when the newer product is detected.
                myLocation = @"SOFTWARE\CA\ARCserve Unified Data Protection\Engine\Customization";
                Logger.TraceFormat("Managing D2D-17 version. Customization registry location: {0}", myLocation);
            }
            else
            {
                // Also the result whenever IsD2D17Version fails and returns false.
                myLocation = @"SOFTWARE\CA\CA ARCserve D2D\Customization";
                Logger.TraceFormat("Managing D2D-16 version. Customization registry location: {0}", myLocation);
            }
            return myLocation;
        }

        /// <summary>
        /// Gets the Install Path registry location for 16/17.
        /// </summary>
        /// <returns>location of the InstallPath key</returns>
        public string GetInstallPathRegistryLocation()
        {
            // Relative key path, chosen the same way as GetCustomizationRegistryLocation.
            string myLocation = string.Empty;

            // The older path is also used when detection throws, because IsD2D17Version then
            // returns false.
            if (IsD2D17Version())
            {
                myLocation = @"SOFTWARE\CA\ARCserve Unified Data Protection\Engine\InstallPath";
                Logger.TraceFormat("Managing D2D-17 version. Install path registry location: {0}", myLocation);
            }
            else
            {
                myLocation = @"SOFTWARE\CA\CA ARCserve D2D\InstallPath";
                Logger.TraceFormat("Managing D2D-16 version. Install path registry location: {0}", myLocation);
            }
            return myLocation;
        }

        /// <summary>
        /// Get the Display Name of the software based on the version
        /// </summary>
        /// <returns>Display Name of the software</returns>
        public string GetDisplayName()
        {
            // BuildUninstallCommandArguments looks up the uninstall key through this name. The
            // older name is mapped there to a fixed product key.
            string myDisplayName = string.Empty;

            // The decision depends on IsD2D17Version, which re-reads the registry on each call.
            if (IsD2D17Version())
            {
                myDisplayName = "arcserve Unified Data Protection";
                Logger.TraceFormat("Managing D2D-17 version. Display Name: {0}", myDisplayName);
            }
            else
            {
                myDisplayName = "CA ARCserve D2D";
                Logger.TraceFormat("Managing D2D-16 version. Display Name: {0}", myDisplayName);
            }

            return myDisplayName;
        }
        #endregion Download & Install

        #region License

        ///<summary>
        /// This method would take care of DOWNLOADING the LICENSE file from the list.
        ///<summary>/
        /// <returns>true/false</returns>
        protected IntegratedBackupDownloadValidator.DownLoadStatus DownloadLicenseFiles(out string VersionToBeApplied, IntegratedBackupDownloadValidator.LicenseType LicenseType)
        {
            // The initial value is replaced by the call on the next line.
            IntegratedBackupDownloadValidator.DownLoadStatus DownLoadStatus = IntegratedBackupDownloadValidator.DownLoadStatus.NotRequired;
            // The version to apply comes back through the out parameter and is handed to the
            // caller unchanged.
            DownLoadStatus = IntegratedBackupDownloadValidator.DownLoadLicenseFiles(LicenseType, out string VersionToBe);
            // Set on every path, as the out parameter requires, even when the download failed.
            VersionToBeApplied = VersionToBe;
            // Only Failed records a message here. Every other status is left for ApplyLicense to
            // act on.
            if (DownLoadStatus == IntegratedBackupDownloadValidator.DownLoadStatus.Failed)
            {
                // The message is stored under the Downloading action, not under ApplyLicense.
                // ApplyLicense then writes its own override.
                IntegratedBackupErrorManager.Instance.SetErrorMessage(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Downloading.ToString(), "License file DownLoadFailed");
            }

            // ApplyLicense branches on this value: Failed, SuccesfullyDownloaded, NotRequired or
            // any other status.
            return DownLoadStatus;
        }

        #endregion License

        #region Patch

        ///<summary>
        /// This method would take care of DOWNLOADING the UPDATE files from the list.
        ///<summary>/
        /// <returns>true/false</returns>
        protected bool DownloadPatchFile()
        {
            // Replaced by the result of the download call.
            IntegratedBackupDownloadValidator.DownLoadStatus DownLoadStatus = IntegratedBackupDownloadValidator.DownLoadStatus.NotRequired;
            // UpdateApply is set before the download, so a failed patch download leaves that
            // status with the error under Downloading.
            IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.UpdateApply);
            // Passes the installed update version, the upgrade permission and the bitness. The out
            // flag is received but this method does not look at it.
            DownLoadStatus = IntegratedBackupDownloadValidator.DownLoadPatchFile(InstalledVersionInfo.UpdateVersion,
                                                                                     IntegratedBackupConfig.Instance.AllowUpgrade,
                                                                                     ApplianceConfig.Instance.Is64Bit,
                                                                                     out bool SkipUnzippingNow
                                                                                     );
            // Only Failed stops here. Any other result returns true and lets InstallD2DPatch run.
            if (DownLoadStatus == IntegratedBackupDownloadValidator.DownLoadStatus.Failed)
            {
                // The patch description is looked up with platform "All" and is used only for the
                // error text.
                FileDescription ResourceFile_FileDescription = IntegratedBackupDownloader.Instance.GetD2DFD("All", IntegratedBackupClient.FileId.Update);
                if (ResourceFile_FileDescription is null)
                {
                    IntegratedBackupErrorManager.Instance.SetErrorMessage(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Downloading.ToString(), "Installer file DownLoadFailed");
                }
                else
                {

                    // The same two-part localized message as for the main installer, with the
                    // patch's ResourcePath inserted twice.
                    string ApplyErrorMsg =
                                            NLocalMsg.Get_Exception_String("D2D_BACKUP_ERROR_008") + // Download of %1 failed.
                                        (ResourceFile_FileDescription.ResourcePath) +   // %1
                                        " " +
                                        NLocalMsg.Get_Exception_String("D2D_BACKUP_ERROR_009") +  //Please make sure that the UNC path %1 is available.
                                        (ResourceFile_FileDescription.ResourcePath) +   // %1
                                        "";
                    // Recorded under Downloading. The caller then skips InstallD2D.
                    IntegratedBackupErrorManager.Instance.SetErrorMessage(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Downloading.ToString(), ApplyErrorMsg);
                }
                return false;
            }//if (DownLoadStatus == IntegratedBackupDownloadValidator.DownLoadStatus.Failed)

            return true;
        }//protected bool DownloadPatchFile()
        #endregion Patch

        #region Branding related

        /// <summary>
        /// Used by the OEM extraction phase of InstallD2DMain. It stores the text under the
        /// Installing action and sets InstallationFailed, and the caller then returns without
        /// launching anything.
        /// </summary>
        private void BrandingApplyErrorHandler(string ApplyErrorMsg)
        {
            // Message first, then status, so the failure text is in place when the status changes.
            IntegratedBackupErrorManager.Instance.SetErrorMessage(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Installing.ToString(), ApplyErrorMsg);
            IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.InstallationFailed);
        }

        #endregion Branding related

        #region Install

        private void InstallD2DMain(InstallCredentials _InstallCredentials)
        {
            // A retry after a failed install or uninstall keeps that failure status visible. It is
            // replaced only by whatever the exit code sets later. Any other status becomes
            // Installing.
            if (IntegratedBackupConfig.Instance.InstallationStatus != IntegratedBackupMaint.IntegratedBackupInstallationStatus.InstallationFailed
                && IntegratedBackupConfig.Instance.InstallationStatus != IntegratedBackupMaint.IntegratedBackupInstallationStatus.UninstallationFailed)
            {
                IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.Installing);
            }

            // Starts empty so that the finally block below can tell whether a copy was ever made.
            string UserToolTempInstallerPath = "";
            string sourceFile = "";

            #region Copy Branding Installer file to User App folder
            try
            {
                // Marks the profile as not applied before installing, so ApplyConfig must succeed
                // again on the new installation. SetProfileApplied saves only when the value
                // actually changes.
                SetProfileApplied(false);
                string x = IntegratedBackupDownloadValidator.IntegratedBackupDir;
                // The branding archive is read from the agent's own base directory, not from the
                // download folder.
                string BrandingFile = AppDomain.CurrentDomain.BaseDirectory + "OEM.ZIP";

                // Repeats the credential check, because the install runs under these credentials
                // through impersonation.
                if (string.IsNullOrEmpty(IntegratedBackupConfig.Instance.IntegratedBackupUser) || string.IsNullOrEmpty(IntegratedBackupConfig.Instance.IntegratedBackupPassword))
                {
                    if (Logger.IsErrorEnabled) Logger.ErrorFormat("Installation Failed :  {0}", "Username OR Password is empty.");
                    BrandingApplyErrorHandler(NLocalMsg.Get_Exception_String("D2D_BACKUP_ERROR_002"));
                    return;
                }
                else
                {
                    // The first impersonation only finds the user's application folder and
                    // extracts OEM.ZIP into it. The impersonation ends when the using block
                    // closes, before the installer is copied.
                    using (Impersonator _Impersonator = new Impersonator())
                    {
                        // Failure to impersonate stops the install with localized message 003 and
                        // InstallationFailed.
                        if (_Impersonator.ImpersonateValidUser(_InstallCredentials.userName, _InstallCredentials.domainName, _InstallCredentials.secPass))
                        {
                            // At this point the path holds the folder itself. In the finally block
                            // File.Exists is false for a folder, so it is not deleted even if the
                            // second phase stops before the path is replaced.
                            UserToolTempInstallerPath = _Impersonator.GetUserAppPath();
                            if (Logger.IsInfoEnabled) Logger.InfoFormat("AppPath: {0}", UserToolTempInstallerPath);

                        }
                        else
                        {
                            if (Logger.IsErrorEnabled)
                                Logger.ErrorFormat("UpdateApply Failed (Copy installer file to UserApp Path):  {0}", "Not able to Impersonate using the Credentials received. With user: " + IntegratedBackupConfig.Instance.IntegratedBackupUser);
                            BrandingApplyErrorHandler(NLocalMsg.Get_Exception_String("D2D_BACKUP_ERROR_003"));
                            return;
                        }
                        // A missing OEM.ZIP stops the install before the installer is copied or
                        // launched.
                        if (File.Exists(BrandingFile))
                        {
                            BrandingManagerObj.UnCompressOEM(BrandingFile, UserToolTempInstallerPath);
                        }
                        else
                        {
                            if (Logger.IsErrorEnabled)
                                Logger.ErrorFormat("Branding file not found.{0}", BrandingFile);
                            // The missing file's full path is included in the stored message.
                            BrandingApplyErrorHandler(string.Format("Branding file not found.{0}", BrandingFile));
                            return;
                        }
                    }//using Impersonator
                }//if (string.IsNullOrEmpty(IntegratedBackupConfig.Instance.IntegratedBackupUser) || string.IsNullOrEmpty(IntegratedBackupConfig.Instance.IntegratedBackupPassword))
            }//try
            catch (Exception CpOemEx)
            {
                // Any failure while impersonating or extracting is reported with localized message
                // 001, and the installer is not launched.
                if (Logger.IsErrorEnabled)
                    Logger.ErrorFormat(NLocalMsg.Get_Exception_String("D2D_BACKUP_ERROR_001") + " Exception:{0}", CpOemEx);
                BrandingApplyErrorHandler(NLocalMsg.Get_Exception_String("D2D_BACKUP_ERROR_001"));
                return;
            }//catch (Exception CpOemEx)
            #endregion Copy Branding Installer file to User App folder

            // A default result, replaced when the launch runs. The exit-code switch is reached
            // only after a launch, because every other path returns.
            ActionResult _ActionResult = new ActionResult();
            try
            {
                // The installer that DownLoadFilesMain extracted. The finally block deletes it
                // after every attempt, so a retry needs a fresh download and extraction.
                sourceFile = IntegratedBackupDownloadValidator.IntegratedBackupDir + '\\' + IntegratedBackupClient.InstallerFileName;
                // A second impersonation, so that the copy and the launch both run as the
                // configured user.
                using (Impersonator _Impersonator = new Impersonator())
                {
                    if (_Impersonator.ImpersonateValidUser(_InstallCredentials.userName, _InstallCredentials.domainName, _InstallCredentials.secPass))
                    {

                        // From here on the path names the installer copy, and the finally block
                        // deletes that copy.
                        UserToolTempInstallerPath = System.IO.Path.Combine(_Impersonator.GetUserAppPath(), InstallerFileName);
                        if (Logger.IsInfoEnabled) Logger.InfoFormat("AppPath: {0}", UserToolTempInstallerPath);
                        // Overwrite is on, so a copy left by an earlier attempt does not make Copy
                        // throw.
                        System.IO.File.Copy(sourceFile, UserToolTempInstallerPath, true);

                        D2DClientFactory.SupportedVersion d2dSupportedVersion;

                        // The argument set is chosen from the copied file's own version, not from
                        // the factory. A missing or unparsable FileVersion makes the Version
                        // constructor throw, which ends in InstallationFailed.
                        FileVersionInfo myInfo = FileVersionInfo.GetVersionInfo(UserToolTempInstallerPath);
                        // Three parts, so 5.0.1897 compares as lower than 5.0.1897.0. The >= test
                        // below still accepts both, as the comment there says.
                        Version D2D17Version = new Version("5.0.1897"); // Need D2D 17 if this version or higher
                        Version InstallerVersion = new Version(myInfo.FileVersion);
                        
                        Logger.TraceFormat("Launching executable with version: [ {0} ]", InstallerVersion.ToString());
                        // 5.0.1897, 5.0.1897.0 and any later build select the Seventeen arguments;
                        // anything older gets the Sixteen argument set.
                        if (InstallerVersion >= D2D17Version)
                            d2dSupportedVersion = D2DClientFactory.SupportedVersion.Seventeen;
                        else
                            d2dSupportedVersion = D2DClientFactory.SupportedVersion.Sixteen;

                        // Filled by GenericLaunch through ref and stored in the ActionResult
                        // together with the exit code.
                        string ExecutionStatus = null;
                        // Launches the copy on the local address with the arguments chosen by
                        // version and 3000 as the wait argument. The ActionResult keeps the exit
                        // code, the execution status and an empty third value.
                        _ActionResult = new ActionResult(_Impersonator.GenericLaunch(
                            (int)GenericLaunchLevel.ProcessIsDisposable
                            , "127.0.0.1"
                            , UserToolTempInstallerPath
                            , BuildCommandLineArguments(d2dSupportedVersion)
                            , 3000
                            , ref ExecutionStatus
                            , Logger), ExecutionStatus,
                            ""
                            );

                    }
                    else
                    {
                        if (Logger.IsErrorEnabled)
                            Logger.ErrorFormat("Installation Failed (Copy installer file to UserApp Path):  {0}", "Not able to Impersonate using the Credentials received. With user: " + IntegratedBackupConfig.Instance.IntegratedBackupUser);
                        IntegratedBackupErrorManager.Instance.SetErrorMessage(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Installing.ToString(), NLocalMsg.Get_Exception_String("D2D_BACKUP_ERROR_003"));
                        IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.InstallationFailed);
                        return;
                    }
                }
                // Logged before the switch so that every exit code appears in the debug log,
                // including unknown ones.
                if (Logger.IsDebugEnabled) Logger.DebugFormat("Exitcode: {0}", _ActionResult.ExitCode);

                #region D2D Installer exitCode related handling
                // Each case writes a status through SetInstallationStatusIfRequired.
                // RebootHandler, called right after by Validate_Download_Install, acts on the
                // reboot states.
                switch (_ActionResult.ExitCode)
                {
                    // Success without a reboot is handled exactly like 3010. Both record the
                    // current time as pending and set InstallingRebootRequired, so the pass waits
                    // for a restart before treating the product as installed.
                    case 0://0 --- Install action succeeded, no reboot required
                    case 3010://3010 --- Install action succeeded, but reboot is required
                        #region Need REBOOT for Complete Install
                        //NOTE: Registry & Installer log for D2D says 3010 (non-zero), but the Email says 0(Finished Successfuly) for the same action - causing Mis-leading 
                        IntegratedBackupConfig.Instance.RebootPendingTime = DateTime.Now; //set Pending reboot
                        IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.InstallingRebootRequired);
                        if (Logger.IsWarnEnabled) Logger.WarnFormat("InstallD2D() Exitcode {0}, set as Reboot required.", _ActionResult.ExitCode);
                        //ExitCode 3010, This might be an intermediate process which reboot the machine to continue the actual installation. No log file will be created here.
                        #endregion Need REBOOT for Complete Install
                        break;

                    // The pending time is recorded and the Installing message cleared.
                    // RebootRequiredBeforeInstall then keeps Validate_Download_Install from
                    // downloading until after a restart.
                    case 1072://1072 --- Install action failed. A restart is required before installation can continue.
                        #region Reboot required BEFORE install
                        IntegratedBackupConfig.Instance.RebootPendingTime = DateTime.Now; //set Pending reboot
                        IntegratedBackupErrorManager.Instance.ClearError(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Installing.ToString());
                        IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.RebootRequiredBeforeInstall);
                        if (Logger.IsWarnEnabled) Logger.WarnFormat("InstallD2D() Exitcode {0}, Reboot required before Install.", _ActionResult.ExitCode);
                        #endregion Reboot required BEFORE install
                        break;

                    // Both codes store localized message 006 and set InstallationFailed.
                    case 1630://1630 --- Error in the installation, product is not supprted.
                    case 1633://1633 --- Installation failed, to the current platform
                        #region Platform not Supported or other reason
                        IntegratedBackupErrorManager.Instance.SetErrorMessage(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Installing.ToString(), NLocalMsg.Get_Exception_String("D2D_BACKUP_ERROR_006"));
                        IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.InstallationFailed);
                        if (Logger.IsWarnEnabled) Logger.WarnFormat("InstallD2D() Exitcode {0}, System requirements not met.", _ActionResult.ExitCode);

                        break;
                    #endregion Platform not Supported or other reason

                    // No message is stored and the status stays Installing, so a later pass tries
                    // again.
                    case 1618://1618 --- Installation Failed - Another instance of the installer is already running
                        #region Another installation going on
                        IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.Installing);
                        if (Logger.IsWarnEnabled) Logger.WarnFormat("InstallD2D() Exitcode {0}, Another installer instance is running.", _ActionResult.ExitCode);

                        break;
                    #endregion Another installation going on

                    // The exit code number is appended to localized message 004. For example, code
                    // 1603 gives that text followed by "1603".
                    default:
                        #region Default //other unknown error occured
                        IntegratedBackupErrorManager.Instance.SetErrorMessage(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Installing.ToString(), NLocalMsg.Get_Exception_String("D2D_BACKUP_ERROR_004") + _ActionResult.ExitCode);
                        IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.InstallationFailed);
                        if (Logger.IsWarnEnabled) Logger.WarnFormat("InstallD2D() Exitcode {0}, Failed. Default exitcode reached.", _ActionResult.ExitCode);


                        break;
                        #endregion Default //other unknown error occured
                }//switch (_ActionResult.ExitCode)
                #endregion D2D Installer exitCode related handling
            }//try
            catch (Exception InstallEx)
            {
                // An exception from the copy, the version read or the launch sets
                // InstallationFailed without a per-action message.
                if (Logger.IsErrorEnabled) Logger.ErrorFormat("InstallD2D Failed. Exception: {0}", InstallEx);
                IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.InstallationFailed);
                return;
            }//catch (Exception InstallEx)
            finally
            {
                // cleanup the user's temp install file
                if (!string.IsNullOrEmpty(UserToolTempInstallerPath)
                    &&  System.IO.File.Exists(UserToolTempInstallerPath))
                {
                    // Runs on every path, including the early returns above. A failed delete is
                    // only logged at debug level, so the pass is not disturbed.
                    try
                    {
                        if (Logger.IsInfoEnabled) Logger.InfoFormat("InstallD2DMain: deleting tmp file {0}", UserToolTempInstallerPath);
                        System.IO.File.Delete(UserToolTempInstallerPath);
                    }
                    catch (Exception ex)
                    {
                        if (Logger.IsDebugEnabled) Logger.DebugFormat("InstallD2DMain: failed to clean up tmp file {0} : {1}", UserToolTempInstallerPath, ex.Message);

                    }
                }
                // also need to clean up original one that is not in the wrong location
                if (!string.IsNullOrEmpty(sourceFile)
                    && System.IO.File.Exists(sourceFile))
                {
                    // Deletes the installer extracted in IntegratedBackupDir as well, so a later
                    // attempt cannot reuse a stale file.
                    try
                    {
                        if (Logger.IsInfoEnabled) Logger.InfoFormat("InstallD2DMain: deleting tmp file {0}", sourceFile);
                        System.IO.File.Delete(sourceFile);
                    }
                    catch (Exception ex)
                    {
                        if (Logger.IsDebugEnabled) Logger.DebugFormat("InstallD2DMain: failed to clean up tmp file {0} : {1}", sourceFile, ex.Message);

                    }
                }

            }//finally

        }//private void InstallD2DMain(InstallCredentials _InstallCredentials)
        /// <summary>
        /// This method would take care the browsing of the update file which has been downloaded.
        /// And Install D2D based on the update file notified.
        /// </summary>
        /// <param name="InstallerType"></param>
        private void InstallD2D(string InstallerType)
        {
            //Get share drive credentials
            InstallCredentials _InstallCredentials = GetInstallCredentials(
                                                                IntegratedBackupConfig.Instance.IntegratedBackupUser,
                                                                IntegratedBackupConfig.Instance.IntegratedBackupPassword);

            #region Install based on InstallerType
            // This comparison is exact and case-sensitive. Every other value, including UPDATE and
            // HOTFIX, runs InstallD2DPatch.
            if (InstallerType == "MAININSTALLER")
            {
                // The credentials were split into domain and user above by GetInstallCredentials.
                InstallD2DMain(_InstallCredentials);//Install
            }
            else
            {
                // Receives the same credentials and runs the downloaded update file.
                InstallD2DPatch(_InstallCredentials);     //UPDATE                    
            }
            #endregion Install based on InstallerType
        }

        #endregion Install

        #region Install - Update

        ///<summary>
        /// This method would take care the browsing of the update file then
        /// 1) copy the browsed update file to the D2D download directory
        /// 2) copy the update file to the client's drive. [IntegratedBackupD2D folder]
        /// 3) Install Update 
        /// 5) delete the copied file in the D2D download path
        ///<summary>/
        private void InstallD2DPatch(InstallCredentials _InstallCredentials)
        {
            // UpdateApply is set first, so it is visible while the patch runs. The exit code may
            // replace it below.
            IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.UpdateApply);

            string sourceFilePath;
            string UserToolTempInstallerPath = "";

            #region Update Logic
            // UPDATE to Install
            // 1 Copy installer file from D2D download path to User_app folder then Install                
            ActionResult _ActionResult = new ActionResult();
            try
            {
                // The update file name comes from the downloader. The file sits in the same folder
                // the patch download wrote to.
                sourceFilePath = IntegratedBackupDownloadValidator.IntegratedBackupDir + '\\' + IntegratedBackupDownloader.Instance.UPDATE_INSTALLER;
                // The copy and the launch both run under the impersonated user.
                using (Impersonator _Impersonator = new Impersonator())
                {
                    if (_Impersonator.ImpersonateValidUser(_InstallCredentials.userName, _InstallCredentials.domainName, _InstallCredentials.secPass))
                    {
                        // Once set, this copy is deleted by the finally block below.
                        UserToolTempInstallerPath = System.IO.Path.Combine(_Impersonator.GetUserAppPath(), IntegratedBackupDownloader.Instance.UPDATE_INSTALLER);
                        if (Logger.IsInfoEnabled) Logger.InfoFormat("UpdateApply AppPath: {0}", UserToolTempInstallerPath);
                        // Overwrite is on, so a copy left by an earlier attempt does not make Copy
                        // throw.
                        System.IO.File.Copy(sourceFilePath, UserToolTempInstallerPath, true);

                        string ExecutionStatus = null;
                        // Same launch as the main installer, but with level 2 and the fixed patch
                        // arguments from BuildCommandLineArgumentsPatch.
                        _ActionResult = new ActionResult(_Impersonator.GenericLaunch(
                            2
                            , "127.0.0.1"
                            , UserToolTempInstallerPath
                            , BuildCommandLineArgumentsPatch()   //buildCommandLineArguments
                            , 3000
                            , ref ExecutionStatus
                            , Logger), ExecutionStatus,
                            ""
                            );

                    }
                    else
                    {
                        if (Logger.IsErrorEnabled)
                            Logger.ErrorFormat("UpdateApply Failed (Copy installer file to UserApp Path):  {0}", "Not able to Impersonate using the Credentials received. With user: " + IntegratedBackupConfig.Instance.IntegratedBackupUser);
                        IntegratedBackupErrorManager.Instance.SetErrorMessage(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Installing.ToString(), NLocalMsg.Get_Exception_String("D2D_BACKUP_ERROR_003"));
                        IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.UpdateApplyFailed);
                        return;
                    }
                }
                // The exit message is logged as well, which helps with the negative codes handled
                // below.
                if (Logger.IsDebugEnabled) Logger.DebugFormat("Exitcode: {0}, ExitMessage: {1}", _ActionResult.ExitCode, _ActionResult.ExitMessage);

                #region Update exitCode handling
                // Patch failures use UpdateApplyFailed rather than InstallationFailed, so
                // main-install logic keyed on InstallationFailed does not react to them.
                switch (_ActionResult.ExitCode)
                {
                    // Zero, -520026876 and 3010 all take the same path: pending time recorded,
                    // Installing message cleared, status UpdateRebootRequired.
                    case 0:        //0 --- Install action succeeded, no reboot required

                    case -520026876:
                    case 3010://3010 --- Install action succeeded, but reboot is required
                        //NOTE: Registry & Installer log for D2D say 3010 (non-zero), but the Email say 0 for the same action - causing Mis-leading 
                        //Reboot Req account for this scenario                            
                        IntegratedBackupConfig.Instance.RebootPendingTime = DateTime.Now; //set Pending reboot
                        // Clears any Installing message left from an earlier failed attempt.
                        IntegratedBackupErrorManager.Instance.ClearError(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Installing.ToString());
                        IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.UpdateRebootRequired);
                        if (Logger.IsWarnEnabled) Logger.WarnFormat("InstallD2DPatch() Exitcode {0}, Set as Reboot required.", _ActionResult.ExitCode);
                        //ExitCode 3010, This might be an intermediate process which reboot the machine to continue the actual installation. No log file will be created here.
                        break;

                    // Same handling as in InstallD2DMain: pending time recorded and
                    // RebootRequiredBeforeInstall set.
                    case 1072://1072 --- Install action failed. A restart is required before installation can continue.
                        #region Need REBOOT BEFORE install
                        IntegratedBackupConfig.Instance.RebootPendingTime = DateTime.Now; //set Pending reboot
                        IntegratedBackupErrorManager.Instance.ClearError(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Installing.ToString());
                        IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.RebootRequiredBeforeInstall);
                        if (Logger.IsWarnEnabled) Logger.WarnFormat("InstallD2DPatch() Exitcode {0}, Set as Reboot required before Install.", _ActionResult.ExitCode);
                        #endregion Need REBOOT BEFORE install
                        break;

                    // The code's own message says an active backup blocked the update. The status
                    // becomes UpdateApplyFailed.
                    case -520026874:
                        #region Backup in Progress
                        IntegratedBackupErrorManager.Instance.SetErrorMessage(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Installing.ToString(), "Backup inprogress - Update will resume later");
                        IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.UpdateApplyFailed);
                        if (Logger.IsWarnEnabled) Logger.WarnFormat("InstallD2DPatch() Exitcode {0}, Active job inprogress. Retry Update apply later.", _ActionResult.ExitCode);
                        #endregion Backup in Progress
                        break;

                    // Localized message 006, with UpdateApplyFailed instead of InstallationFailed.
                    case 1630://1630 --- Error in the installation, product is not supprted.
                    case 1633://1633 --- Installation failed, to the current platform
                        #region Platform not Supported or other reason
                        IntegratedBackupErrorManager.Instance.SetErrorMessage(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Installing.ToString(), NLocalMsg.Get_Exception_String("D2D_BACKUP_ERROR_006"));
                        IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.UpdateApplyFailed);
                        if (Logger.IsWarnEnabled) Logger.WarnFormat("InstallD2DPatch() Exitcode {0}, System requirements not met.", _ActionResult.ExitCode);

                        break;
                    #endregion Platform not Supported or other reason

                    // The status stays UpdateApply with no message, so a later pass tries again.
                    case 1618://1618 --- Installation Failed - Another instance of the installer is already running
                        #region Another installation going on
                        IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.UpdateApply);
                        if (Logger.IsWarnEnabled) Logger.WarnFormat("InstallD2DPatch() Exitcode {0}, Another installer instance is running.", _ActionResult.ExitCode);
                        #endregion Another installation going on
                        break;

                    // Unknown codes append the number to localized message 004 and set
                    // UpdateApplyFailed.
                    default:
                        #region Default //other unknown error occured
                        IntegratedBackupErrorManager.Instance.SetErrorMessage(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Installing.ToString(), NLocalMsg.Get_Exception_String("D2D_BACKUP_ERROR_004") + _ActionResult.ExitCode);
                        IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.UpdateApplyFailed);
                        if (Logger.IsWarnEnabled) Logger.WarnFormat("InstallD2DPatch() Exitcode {0}, Failed. Default exitcode reached.", _ActionResult.ExitCode);
                        break;
                        #endregion Default //other unknown error occured     
                }//switch (_ActionResult.ExitCode)                    
                #endregion Update exitCode handling
            }//try
            catch (Exception updateApplyEx)
            {
                // An exception during copy or launch sets UpdateApplyFailed without a per-action
                // message.
                if (Logger.IsErrorEnabled) Logger.ErrorFormat("InstallD2DPatch() Failed. Exception: {0}", updateApplyEx);
                IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.UpdateApplyFailed);
                return;
            }//catch (Exception updateApplyEx)
            finally
            {
                // cleanup the user's temp install file
                if (!string.IsNullOrEmpty(UserToolTempInstallerPath) && System.IO.File.Exists(UserToolTempInstallerPath))
                {
                    // Only the user's copy is deleted here. Unlike InstallD2DMain, the update file
                    // in IntegratedBackupDir is left in place.
                    try
                    {
                        if (Logger.IsInfoEnabled) Logger.InfoFormat("InstallD2DPatch: deleting tmp file {0}", UserToolTempInstallerPath);
                        System.IO.File.Delete(UserToolTempInstallerPath);
                    }
                    catch (Exception ex)
                    {
                        if (Logger.IsDebugEnabled) Logger.DebugFormat("InstallD2DPatch: failed to clean up tmp file {0} : {1}", UserToolTempInstallerPath, ex.Message);

                    }
                }
            }//finally
            #endregion Update Logic
        }//private void InstallD2DPatch(InstallCredentials _InstallCredentials)
        #endregion Install - Update

        #region Uninstall
        ///<summary>
        /// This method would call all the Un-install initialization functionality requested.
        ///<summary>/
        private void UnInstallD2D()
        {
            // Stays null until BuildUninstallCommandArguments runs. An empty result sends the
            // method to the registry failure branch.
            string UninstallCommand = null;
            if (Logger.IsInfoEnabled) Logger.Info("UnInstallD2D Started...");
            // Acts only when a product version with a major part above 0 was loaded this pass.
            // Otherwise nothing is attempted and the status is left unchanged.
            if (InstalledVersionInfo.ProductVersion.Major > 0)
            {
                if (Logger.IsInfoEnabled) Logger.Info("UnInstallD2D Started...");
                #region Cleanup before uninstall
                try
                {
                    // Clears the apply, download, install and upgrade messages before the attempt.
                    CleanupBeforeUninstall();
                    InstallOrUpgradeEvaluator installOrUpgradeEvaluator = new InstallOrUpgradeEvaluator(Logger, InstalledVersionInfo);
                    // A new evaluator decides ownership. The field of the same name is not
                    // updated.
                    bool InstalledByBranovik = installOrUpgradeEvaluator.IsBranovikD2DInstalled();
                    // A product this agent does not own is left installed. The status becomes
                    // Unknown and no command is run.
                    if (!InstalledByBranovik)
                    {
                        Logger.GlobalTrace("UnInstallD2D: Existing D2D is not managed by Branovik, assume standalone and skip uninstall.");
                        IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.Unknown);
                        return;
                    }


                    // Null when the uninstall key or value cannot be found. The else branch below
                    // then records UninstallationFailed.
                    UninstallCommand = BuildUninstallCommandArguments();
                    if (Logger.IsInfoEnabled) Logger.Info("Reformatted uninstall command: " + UninstallCommand);
                    ActionResult _ActionResult = new ActionResult();
                    // Only a non-empty command is launched.
                    if (!string.IsNullOrEmpty(UninstallCommand))
                    {
                        #region Uniinstall Action
                        // Uninstall uses ProcessLauncher directly, without impersonation, unlike
                        // the install paths.
                        ProcessLauncher pl = new ProcessLauncher();
                        ProcessLauncher.ProcessExecutionResult pres = null;
                        // Passed to LaunchProcess as the wait argument for both uninstall
                        // variants.
                        int uninstallWaitTime = 3600;

                        // Runs IsD2D17Version again, and it must agree with the choice made inside
                        // BuildUninstallCommandArguments for the split below to find the
                        // executable.
                        if (IsD2D17Version())
                        {
                            int indexOfEnd = UninstallCommand.IndexOf("Uninstall.exe", 0, StringComparison.OrdinalIgnoreCase);
                            // Moves past the file name, so the executable part keeps the full
                            // "uninstall.exe".
                            indexOfEnd = indexOfEnd + "Uninstall.exe".Length;
                            // Everything up to and including the executable name becomes the
                            // program to run.
                            string uninstallCommandExe = UninstallCommand.Substring(0, indexOfEnd);

                            // remove one space
                            string uninstallCommandArgs = UninstallCommand.Substring(indexOfEnd + 1);

                            // Logs the executable and its arguments separately before launching.
                            if (Logger.IsInfoEnabled) Logger.Info("Uninstalling D2D R17.");
                            if (Logger.IsInfoEnabled) Logger.Info("Uninstall command executable: " + uninstallCommandExe);
                            if (Logger.IsInfoEnabled) Logger.Info("Uninstall command args: " + uninstallCommandArgs);
                            if (Logger.IsDebugEnabled) Logger.DebugFormat("Uninstalling D2D using {0} with args: {1}", uninstallCommandExe, uninstallCommandArgs);
                            // Runs the executable directly with the remaining arguments.
                            pres = pl.LaunchProcess(uninstallCommandExe, uninstallCommandArgs, uninstallWaitTime, Logger);
                        }
                        else
                        {
                            // The older product is removed through msiexec, with the argument
                            // string built by BuildUninstallCommandArguments.
                            if (Logger.IsInfoEnabled) Logger.Info("Uninstalling D2D R16.5 (or earlier).");
                            if (Logger.IsDebugEnabled) Logger.DebugFormat("Uninstalling D2D using msiexec with args: {0}", UninstallCommand);
                            // The arguments already have the msiexec name removed and the silent,
                            // no-reboot options appended.
                            pres = pl.LaunchProcess("Msiexec.exe", UninstallCommand, uninstallWaitTime, Logger);
                        }

                        // The exit code comes from the process result.
                        if (Logger.IsInfoEnabled) Logger.InfoFormat("UnInstallActionResult- ExitCode: {0}, Message:{1} ", pres.ExitCode, _ActionResult.ExitMessage);
                        // Runs before the exit code is examined, so the applied license data is
                        // reset even when the uninstall fails.
                        UnInstallCleanup();
                        #endregion Uniinstall Action
                        // Exit code mapping for uninstall. Only 3010 records a reboot time, and
                        // only the default case stores a message.
                        switch (pres.ExitCode)
                        {
                            // Success moves the status straight to NotInstalled.
                            case 0:        //0 --- Install action succeeded, no reboot required
                                IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.NotInstalled);
                                break;
                            // Another installer is running, so the status stays Uninstalling and a
                            // later pass tries again.
                            case 1618:
                                IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.Uninstalling);
                                break;
                            // A restart is needed. RebootHandler, called at the end of this
                            // method, acts on UninstallingRebootRequired.
                            case 3010:
                                IntegratedBackupConfig.Instance.RebootPendingTime = DateTime.Now; //set Pending reboot
                                IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.UninstallingRebootRequired);
                                break;
                            // The exit code is appended to localized message 005, and
                            // UninstallationFailed is set.
                            default:
                                IntegratedBackupErrorManager.Instance.SetErrorMessage(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Uninstalling.ToString(), NLocalMsg.Get_Exception_String("D2D_BACKUP_ERROR_005") + pres.ExitCode);
                                IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.UninstallationFailed);
                                if (Logger.IsErrorEnabled) Logger.ErrorFormat("UnInstallD2D Failed. ExitCode: {0}", pres.ExitCode);
                                break;
                        }//switch (pres.ExitCode)
                    }
                    else
                    {
                        //Incase we could not find the uninstall command
                        string UninstallationKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
                        // The key text in the message is fixed, while the lookup itself opens the
                        // key under the 32-bit registry view.
                        IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.UninstallationFailed);
                        IntegratedBackupErrorManager.Instance.SetErrorMessage(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Uninstalling.ToString(), "Not able to get the Uninstall string ( " + UninstallationKey + " ) from registry.");
                        return;
                    }//if (!string.IsNullOrEmpty(UninstallCommand))
                }//try
                #endregion Cleanup before uninstall
                catch (Exception UnInstallEx)
                {
                    // The exception's Message becomes the stored text.
                    IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.UninstallationFailed);
                    IntegratedBackupErrorManager.Instance.SetErrorMessage(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Uninstalling.ToString(), UnInstallEx.Message);
                    if (Logger.IsInfoEnabled) Logger.InfoFormat("UnInstallD2D Faled. Exception:{0}", UnInstallEx);
                    return;
                }//catch (Exception UnInstallEx)
                // Reached after the exit code is handled, but not after the early returns above.
                if (Logger.IsInfoEnabled) Logger.Info("UnInstallD2D Completed...");
                // Gives a 3010 result the chance to trigger or schedule a reboot in this same
                // pass.
                RebootHandler();
            }//if(InstalledVersionInfo.ProductVersion.Major > 0)
        }//private void UnInstallD2D()

        /// <summary>
        /// Called after every launched uninstall, whatever its exit code.
        /// </summary>
        private void UnInstallCleanup()
        {
            // With the applied version cleared, a later reinstall treats the license as not yet
            // applied.
            IntegratedBackupConfig.Instance.AppliedLicenseVersion = string.Empty;
            // Clears the version the server was expected to see.
            IntegratedBackupConfig.Instance.BackupManageVersionExpectedByNCentral = null;
            // Standard is the value the license type falls back to after removal.
            IntegratedBackupConfig.Instance.AppliedLicenseType = IntegratedBackupDownloadValidator.LicenseType.Standard;
        }//private void UnInstallCleanup()

        /// <summary>
        /// Attach clean up function before attempting uninstall
        /// </summary>
        private void CleanupBeforeUninstall()
        {
            // Clears six actions. The Uninstalling message itself is cleared by
            // Validate_Download_Install when installing resumes.
            IntegratedBackupErrorManager.Instance.ClearError(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.ApplyLicense.ToString());
            IntegratedBackupErrorManager.Instance.ClearError(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.ApplyBranding.ToString());
            IntegratedBackupErrorManager.Instance.ClearError(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.ApplyingConfig.ToString());
            IntegratedBackupErrorManager.Instance.ClearError(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Downloading.ToString());
            IntegratedBackupErrorManager.Instance.ClearError(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Installing.ToString());
            IntegratedBackupErrorManager.Instance.ClearError(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.UpgradeInprogress.ToString());
        }//private void CleanupBeforeUninstall()

        #endregion Uninstall

        #region Helper Methods
        ///<summary>
        /// This method would identify the executing installer process credential (Domain & Name) and add domain & username to a new objectELSE
        ///  would add only username to a new object.
        /// It would identify the executing installer process credential (Domain & Name) 
        ///<summary>/
        /// <param name="UserNameWithDomain"></param>
        /// <param name="password"></param>
        /// <returns>InstallCredentials</returns>
        public InstallCredentials GetInstallCredentials(string UserNameWithDomain, string password)
        {
            // The password is copied unchanged. Only the user name is split.
            InstallCredentials _InstallCredentials = new InstallCredentials();
            _InstallCredentials.userName = UserNameWithDomain;
            _InstallCredentials.secPass = password;
            // Only a backslash separates domain and user, for example "CORP\alice". A form like
            // "alice@corp" is kept whole as the user name.
            char DomainSeparator = '\\';
            string split_on = DomainSeparator.ToString();
            // A null argument would throw here. The callers have already rejected empty user
            // names.
            if (UserNameWithDomain.Contains(split_on))
            {
                // For "a\b\c" there are three parts: the domain becomes a, the user becomes b, and
                // c is dropped.
                string[] parts = UserNameWithDomain.Split(DomainSeparator);
                // A trailing backslash, as in "CORP\", gives two parts, the second empty, so the
                // user name becomes empty.
                if (parts.Length > 1)
                {
                    _InstallCredentials.userName = parts[1];
                    _InstallCredentials.domainName = parts[0];
                }
            }//if (UserNameWithDomain.Contains(split_on))
            // Without a backslash, domainName keeps whatever default InstallCredentials sets.
            return _InstallCredentials;
        }//public InstallCredentials GetInstallCredentials(string UserNameWithDomain, string password)
        #endregion Helper Methods

        #region Reboot related
        /// <summary>
        /// Called at the start of each pass, right after an install, and after an uninstall. It
        /// either triggers or schedules a reboot, or moves the status on once a restart has
        /// happened.
        /// </summary>
        private void RebootHandler()
        {
            if ((Logger != null) && (Logger.IsDebugEnabled))
                Logger.Debug("Entering RebootHandler..............");
            // Compared below with the stored pending time to tell whether the machine has
            // restarted since the reboot was recorded.
            DateTime systemStartupTime = framework.util.SystemTicks.GetSystemStartupTime();

            // Acts only on the four reboot states listed in RebootRequired.
            if (RebootRequired() == true)
            {
                // Without braces, this debug check governs only the null check and its two log
                // lines.
                if (Logger.IsDebugEnabled)
                    // ReSharper disable once PossibleInvalidOperationException
                    if (IntegratedBackupConfig.Instance.RebootPendingTime != null)
                    {
                        Logger.Debug("systemStartupTime = " + systemStartupTime);
                        Logger.Debug("IntegratedBackupConfig.Instance.RebootPendingTime = " + IntegratedBackupConfig.Instance.RebootPendingTime);
                    }

                // ReSharper disable once PossibleInvalidOperationException
                if (IntegratedBackupConfig.Instance.RebootPendingTime > systemStartupTime) //the time between reboot is pending and system has not been rebooted yet
                {
                    // Reached when the pending time is later than the last startup. For example,
                    // pending at 10:00 and startup at 08:00 means no restart yet. A null pending
                    // time compares as false and goes to the restarted branch.
                    if (Logger.IsInfoEnabled)
                        Logger.Info("Reboot still pending ........");
                    // Check Reboot permissions
                    if (Reboot.MaintenanceScheduleUtil.Instance.IsRebootScheduleConfigured(framework.util.MaintenanceDataType.RebootActivity, Logger))
                    {
                        // Reached when a reboot schedule is configured for this activity.
                        if (Logger.IsInfoEnabled)
                            Logger.Info("Rebooting........");
                        try
                        {
                            // Asks the reboot manager to reboot for this maintenance activity. The
                            // status stays a reboot state until a later pass sees a newer startup
                            // time.
                            Reboot.RebootManager.Instance.SetReboot(framework.util.MaintenanceDataType.RebootActivity);
                        }
                        catch (Exception RebootEx)
                        {
                            // The message for the failed reboot is stored only when error logging
                            // is enabled.
                            if ((Logger != null) && (Logger.IsErrorEnabled))
                            {
                                // Localized message 007 is followed by the exception text.
                                IntegratedBackupErrorManager
                                        .Instance
                                        .SetErrorMessage(IntegratedBackupMaint.
                                        IntegratedBackupInstallationCurrentAction.CheckingReboot.ToString(),
                                        NLocalMsg.Get_Exception_String("D2D_BACKUP_ERROR_007") + RebootEx.Message
                                        );
                                Logger.Error("Error occurred while Launching the Reboot Process in RebootHandler method: " + RebootEx.Message);
                            }
                        }
                    }
                    else
                    {
                        //mark as installation failure due to reboot pending
                        IntegratedBackupErrorManager
                                  .Instance
                                  .SetErrorMessage(IntegratedBackupMaint.
                                  IntegratedBackupInstallationCurrentAction.CheckingReboot.ToString(),
                                  "Automatic reboot disabled - system requires a manual reboot."
                                  );
                        // No automatic reboot is allowed. The message asks for a manual one and
                        // the reboot is recorded as pending.
                        if ((Logger != null) && (Logger.IsInfoEnabled))
                            Logger.Info("Computer is not allowed to be rebooted automatically");
                        // The status is left unchanged, so each pass comes back here until the
                        // machine restarts.
                        Reboot.RebootManager.Instance.SetPendingReboot(framework.util.MaintenanceDataType.RebootActivity);
                    }//if (IsRebootScheduleConfigured)
                }
                else
                {
                    // Startup is now later than the pending time, so the reboot has happened. The
                    // CheckingReboot message is cleared and the status is moved on.
                    IntegratedBackupErrorManager.Instance.ClearError(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.CheckingReboot.ToString());
                    // Maps the reboot state to the status the next step needs.
                    SetCurrentStatus();
                }//if (IntegratedBackupConfig.Instance.RebootPendingTime > systemStartupTime)

            }//if (RebootRequired == true)
            // Logged on every call, whether or not a reboot state was found.
            if ((Logger != null) && (Logger.IsDebugEnabled))
                Logger.Debug("Exiting RebootHandler..............");
        }//private void RebootHandler()

        /// <summary>
        /// Verifies if the reboot is pending
        /// </summary>
        /// <returns>true/false for the RebootRequired</returns>
        private bool RebootRequired()
        {
            // These four statuses are the only ones treated as waiting for a restart.
            // Validate_Download_Install and RebootHandler both depend on this set.
            if (IntegratedBackupConfig.Instance.InstallationStatus == IntegratedBackupMaint.IntegratedBackupInstallationStatus.InstallingRebootRequired
                || IntegratedBackupConfig.Instance.InstallationStatus == IntegratedBackupMaint.IntegratedBackupInstallationStatus.UninstallingRebootRequired
                || IntegratedBackupConfig.Instance.InstallationStatus == IntegratedBackupMaint.IntegratedBackupInstallationStatus.RebootRequiredBeforeInstall
                || IntegratedBackupConfig.Instance.InstallationStatus == IntegratedBackupMaint.IntegratedBackupInstallationStatus.UpdateRebootRequired)
            {
                // Any of the four gives true.
                return true;
            }
            // Any other status, including the failure states, gives false.
            return false;
        }
        #endregion Reboot related

        #region Validate And Apply License to System

        ///<summary>
        /// Download & apply the license to the system.
        /// - Current Status of the integratedbackup is not INSTALLED then SKIP
        /// - if frozen then SKIP
        /// - else
        ///     - download then
        ///         - if failed then SKIP
        ///         - else apply license
        ///</summary>
        private void ApplyLicense()
        {
            // Read once at the start and passed to both the download and the apply step.
            IntegratedBackupDownloadValidator.LicenseType LicenseType = IntegratedBackupConfig.Instance.LicenseType;
            // Licenses are applied only to an installed product. Any other status stores a message
            // naming the current status.
            if (IntegratedBackupConfig.Instance.InstallationStatus != IntegratedBackupMaint.IntegratedBackupInstallationStatus.Installed)
            {
                // SetErrorMessage_Override replaces any earlier ApplyLicense text with the skip
                // reason.
                IntegratedBackupMaint.Instance.SetErrorMessage_Override(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.ApplyLicense.ToString(), "Skip apply license - current integrated backup installation status is: " + IntegratedBackupConfig.Instance.InstallationStatus.ToString());
                if (Logger.IsInfoEnabled) Logger.InfoFormat("Current Status is: {0}. Skip License Apply", IntegratedBackupConfig.Instance.InstallationStatus.ToString());
                return;
            }
            // A frozen license is never reapplied. The message says why the step was skipped.
            if (IntegratedBackupConfig.Instance.Frozen)
            {
                IntegratedBackupMaint.Instance.SetErrorMessage_Override(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.ApplyLicense.ToString(), "Integrated backup license is frozen - skip apply license.");
                if (Logger.IsInfoEnabled) Logger.Info("Frozen. Skip License Apply");
                return;
            }
            // The fixed place where the downloaded license file is expected under the download
            // folder.
            string LicenseFilePath = IntegratedBackupDownloadValidator.IntegratedBackupDir + "\\OLF\\ca.olf";
            // Filled by the download through its out parameter and handed to LicenseApply.
            string VersionToApply = "";
            // Any exception in download or apply becomes an ApplyLicense message, and the pass
            // goes on.
            try
            {
                // Returns Failed, SuccesfullyDownloaded, NotRequired or another status, and each
                // is handled below.
                IntegratedBackupDownloadValidator.DownLoadStatus LicenseDownLoadStatus = DownloadLicenseFiles(out VersionToApply, LicenseType);
                // A download failure stops here. The message written under Downloading is joined
                // by this ApplyLicense message.
                if (LicenseDownLoadStatus == IntegratedBackupDownloadValidator.DownLoadStatus.Failed)
                {
                    if (Logger.IsErrorEnabled) Logger.ErrorFormat("ApplyLicense failed due to download failure.");
                    IntegratedBackupMaint.Instance.SetErrorMessage_Override(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.ApplyLicense.ToString(), "Failed to apply License due to download failure.");
                    return;
                }
                else if (LicenseDownLoadStatus == IntegratedBackupDownloadValidator.DownLoadStatus.SuccesfullyDownloaded)
                {
                    //compare version & categroy
                    if (File.Exists(LicenseFilePath))
                    {
                        // Applies only when the expected file exists after a successful download.
                        LicenseManager _LicenseManager = new LicenseManager(Logger);
                        string ApplyStatus = null;
                        // On success the ApplyLicense message is cleared. On failure ApplyStatus
                        // says why.
                        if (_LicenseManager.LicenseApply(LicenseFilePath, VersionToApply, LicenseType, out ApplyStatus))
                        {
                            if (Logger.IsInfoEnabled) Logger.Info("License file applied successfuly");
                            IntegratedBackupMaint.Instance.SetErrorMessage_Override(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.ApplyLicense.ToString(), null);
                        }
                        else
                        {
                            // "NOTREQUIRED", compared without regard to case, means the files
                            // already match, so the message is cleared. Other failures leave
                            // whatever LicenseManager recorded.
                            if (!string.IsNullOrEmpty(ApplyStatus) && ApplyStatus.Equals("NOTREQUIRED", StringComparison.OrdinalIgnoreCase))
                            {
                                if (Logger.IsInfoEnabled) Logger.Info("License files Matched. Skip license apply.");
                                IntegratedBackupMaint.Instance.SetErrorMessage_Override(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.ApplyLicense.ToString(), null);
                            }
                            //Apply pass and apply failed already handled in the LicenseManager class                        
                        }
                    }
                    else
                    {
                        // A download reported as successful without the file present is treated as
                        // an invalid license.
                        IntegratedBackupMaint.Instance.SetErrorMessage_Override(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.ApplyLicense.ToString(), "Invalid License file.");
                        if (Logger.IsWarnEnabled) Logger.WarnFormat("ApplyLicense: Unexpected scenario reached. Downloaded file {0} doesnt exists.", LicenseFilePath);
                    }//if(File.Exists(LicenseFilePath))
                }
                else if (LicenseDownLoadStatus == IntegratedBackupDownloadValidator.DownLoadStatus.NotRequired)
                {
                    // Nothing new to download, so any earlier ApplyLicense message is cleared.
                    if (Logger.IsInfoEnabled) Logger.Info("License files Download Notrequired. Skip license apply.");
                    IntegratedBackupMaint.Instance.SetErrorMessage_Override(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.ApplyLicense.ToString(), null);
                }
                else
                {
                    //No need to apply
                    IntegratedBackupMaint.Instance.SetErrorMessage_Override(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.ApplyLicense.ToString(), LicenseDownLoadStatus.ToString());
                    // Any other status stores its own name as the ApplyLicense text.
                    if (Logger.IsInfoEnabled) Logger.InfoFormat("ApplyLicense: LicenseDownLoadstatus: {0}", LicenseDownLoadStatus);
                }
            }
            catch (Exception LicenseEx)
            {
                // The exception text is logged in full and its Message is stored.
                if (Logger.IsErrorEnabled) Logger.ErrorFormat("ApplyLicense Failed: {0}", LicenseEx);
                IntegratedBackupMaint.Instance.SetErrorMessage_Override(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.ApplyLicense.ToString(), "" + "Failed to apply License file(s): " + LicenseEx.Message + "");
                return;
            }
            return;
        }//private void ApplyLicense()
        #endregion Validate And Apply License to System

        #region Apply D2D Profile to the System

        private void ApplyConfig()
        {
            // Profiles are applied only to an installed, non-frozen product. Every other case
            // returns with only a log line.
            if (Logger.IsInfoEnabled) Logger.Info("ApplyConfig - Profile Started");
            // Any status other than Installed skips the step. Unlike ApplyLicense, no
            // ApplyingConfig message is written here.
            if (IntegratedBackupConfig.Instance.InstallationStatus != IntegratedBackupMaint.IntegratedBackupInstallationStatus.Installed)
            {
                if (Logger.IsInfoEnabled) Logger.InfoFormat("Current Status is: {0}. Skip Config Apply", IntegratedBackupConfig.Instance.InstallationStatus.ToString());
                return;
            }
            // Frozen also skips the step without changing the stored message.
            if (IntegratedBackupConfig.Instance.Frozen)
            {
                if (Logger.IsInfoEnabled) Logger.Info("Frozen Skip Config Apply");
                return;
            }
            // Filled by submitProfile through ref when a submission fails.
            string ApplyErrorMsg = "";
            try
            {
                // Check for version of appliance
                Version myApplianceVersionToCompareWith = new Version(framework.ApplianceConfig.Instance.ApplianceVersion);
                // The minimum appliance version is defined elsewhere. The newer path also needs
                // the factory to report Seventeen.
                string AppplianceVersionAsString = string.Empty;
                // Both conditions must hold. Otherwise the older profile and the older manager are
                // used.
                if (myApplianceVersionToCompareWith >= IntegratedBackupFileDownload.versionApplianceMinimum &&
                    D2DClientFactory.Instance.GetSupportedVersion() == D2DClientFactory.SupportedVersion.Seventeen)
                {
                    // A null object means no newer profile came from the server. The
                    // ApplyingConfig message says so and nothing is submitted.
                    IntegratedBackupD2D17Client.IntegratedBackupD2D17Config D2DConfig = (IntegratedBackupD2D17Client.IntegratedBackupD2D17Config)IntegratedBackupMaint.Instance.IntegratedBackupD2DConfig17;
                    // Returns before the final clear, so the null message stays in place.
                    if (D2DConfig is null)
                    {
                        IntegratedBackupMaint.Instance.SetErrorMessage_Override(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.ApplyingConfig.ToString(),
                            "Failed to Apply the D2D17 profile because object was null. D2D17 profile was not received from server.");
                        return;
                    }

                    #region D2D17
                    // validateConfig returning false means the installed settings differ from the
                    // profile, so the profile is validated and submitted.
                    if (D2D17ClientObj.validateConfig(D2DConfig) == false)
                    {

                        if (Logger.IsInfoEnabled) Logger.Info("ApplyConfig - validateD2D17Config(): Profile Change detected...");

                        // Throws an exception listing every problem found. The catch below stores
                        // that list, so nothing is submitted.
                        extraValidationForProfileSettings17(D2DConfig);

                        // Submits with the admin credentials from the profile. A failure leaves
                        // the reason in ApplyErrorMsg.
                        if (D2D17ClientObj.submitProfile(D2DConfig
                                                , D2DConfig.BackupConfig.AdminUserName
                                                , D2DConfig.BackupConfig.AdminPassword
                                                , ref ApplyErrorMsg))
                        {
                            if (Logger.IsInfoEnabled) Logger.Info("ApplyConfig - validateD2D17Config(): New profile applied...");
                            // Recorded as applied only after a successful submit. The flag is
                            // saved only when it changes.
                            SetProfileApplied(true);
                        }
                        else
                        {
                            // The reason is followed by the fixed KBLinkMessage text.
                            IntegratedBackupMaint.Instance.SetErrorMessage_Override(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.ApplyingConfig.ToString(), "Failed to Apply the new profile: " + ApplyErrorMsg + " " + IntegratedBackupClient.KBLinkMessage);
                            if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig - validateD2D17Config(): Profile apply failed with error: " + ApplyErrorMsg);
                            return;
                        }
                    }
                    else
                    {
                        // Settings already match, so the profile counts as applied without a
                        // submit.
                        SetProfileApplied(true);
                        if (Logger.IsInfoEnabled) Logger.Info("D2D17 Settings are up-to-date, Config Apply not required.");
                    }
                    #endregion D2D17
                }

                else
                {

                    #region D2D16
                    // Older path: the same steps using the older profile type and D2DClientObj.
                    IntegratedBackupD2DClient.IntegratedBackupD2DConfig D2DConfig = (IntegratedBackupD2DClient.IntegratedBackupD2DConfig)IntegratedBackupMaint.Instance.IntegratedBackupD2DConfig;
                    // A null profile leaves a message and returns before the final clear.
                    if (D2DConfig is null)
                    {
                        IntegratedBackupMaint.Instance.SetErrorMessage_Override(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.ApplyingConfig.ToString(), "Failed to Apply the profile because object was null. Profile was not received from server.");
                        return;
                    }
                    // validateConfig returning false means the settings differ, so they are
                    // validated and submitted.
                    if (D2DClientObj.validateConfig(D2DConfig) == false)
                    {

                        if (Logger.IsInfoEnabled) Logger.Info("ApplyConfig - validateConfig(): Profile Change detected...");
                        // Throws when any check fails, which lands in the catch below.
                        extraValidationForProfileSettings(D2DConfig);

                        // Submitted with the profile's admin credentials, exactly as on the newer
                        // path.
                        if (D2DClientObj.submitProfile(D2DConfig
                                                , D2DConfig.BackupConfig.AdminUserName
                                                , D2DConfig.BackupConfig.AdminPassword
                                                , ref ApplyErrorMsg))
                        {
                            if (Logger.IsInfoEnabled) Logger.Info("ApplyConfig - validateConfig(): New profile applied...");
                            SetProfileApplied(true);
                        }
                        else
                        {
                            // The appended text matches KBLinkMessage, written out as a literal.
                            IntegratedBackupMaint.Instance.SetErrorMessage_Override(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.ApplyingConfig.ToString(), "Failed to Apply the new profile: " + ApplyErrorMsg + " Please see KBA #11001 in the N-central online documentation.");
                            if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig - validateConfig(): Profile apply failed with error: " + ApplyErrorMsg);
                            return;
                        }
                    }
                    else
                    {
                        // Already up to date, so the profile counts as applied with nothing
                        // submitted.
                        SetProfileApplied(true);
                        if (Logger.IsInfoEnabled) Logger.Info("Settings are up-to-date, Config Apply not required.");
                    }
                    #endregion D2D16
                }
            }//try
            catch (Exception ConfigEx)
            {
                // Catches validation failures as well. Their message is the joined list built in
                // the extraValidation methods.
                if (Logger.IsErrorEnabled) Logger.ErrorFormat("ApplyConfig Failed: {0}", ConfigEx);
                // The exception message is followed by a newline and the fixed reference text.
                IntegratedBackupMaint.Instance.SetErrorMessage_Override(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.ApplyingConfig.ToString(), "Failed to Apply the new profile: " + ConfigEx.Message + "\nPlease see KBA #11001 in the N-central online documentation.");
                return;
            }

            // Reached only after a successful submit or an already matching profile. Clears the
            // ApplyingConfig message.
            IntegratedBackupMaint.Instance.SetErrorMessage_Override(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.ApplyingConfig.ToString(), null);
            if (Logger.IsInfoEnabled) Logger.Info("ApplyConfig - Profile Completed");
        }//private void ApplyConfig()
        /// <summary>
        /// Keeps IsProfileApplied in the saved config in step with the last known profile state.
        /// </summary>
        private void SetProfileApplied(bool ValueToBeSet)
        {
            // Writes and saves only when the value changes, so a pass that changes nothing does
            // not rewrite the config.
            if (IntegratedBackupConfig.Instance.IsProfileApplied != ValueToBeSet)
            {
                IntegratedBackupConfig.Instance.IsProfileApplied = ValueToBeSet;
                // Saved at once, so the flag survives an agent restart.
                IntegratedBackupConfig.Instance.Save();
                // Only a change to true tells IntegratedBackupMaint that new installation
                // information is available.
                if (ValueToBeSet == true)
                {
                    //reset last success time reset time
                    IntegratedBackupMaint.Instance.NewInstallationInfoAvailableTime();
                }
            }
        }//private void SetProfileApplied(bool ValueToBeSet)
        /// <summary>
        /// Checks the older profile before submission and gathers every problem instead of stopping
        /// at the first. It throws a single exception listing them all, or returns normally when
        /// none were found.
        /// </summary>
        private void extraValidationForProfileSettings(IntegratedBackupD2DClient.IntegratedBackupD2DConfig d2dConfig)
        {
            if (Logger.IsDebugEnabled) Logger.Debug("ApplyConfig - Performing extra profile validation");
            
            // Each failed check adds one line. The lines are joined at the end.
            List<string> messages = new List<string>();
            // Stays false unless initD2DConn succeeds. Every remote path and cloud check below is
            // skipped while it is false.
            bool backupManagerConnectionInited = false;
            // backup destination
            try
            {
                // The username and password checks only add messages; the connection attempt below
                // runs anyway.
                if (string.IsNullOrEmpty(d2dConfig.BackupConfig.AdminUserName))
                {
                    messages.Add("Backup admin username is not set");
                    if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** Backup admin username is not set");
                }
                if (string.IsNullOrEmpty(d2dConfig.BackupConfig.AdminPassword))
                {
                    messages.Add("Backup admin password is not set");
                    if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** Backup admin password is not set");
                }
              
                // Uses the admin credentials even when one is empty. The result decides whether
                // the remote checks below run.
                backupManagerConnectionInited = initD2DConn(d2dConfig.BackupConfig.AdminUserName, d2dConfig.BackupConfig.AdminPassword);
               
                // A failed connection adds one message. The remaining field checks still run.
                if (!backupManagerConnectionInited)
                {
                    messages.Add("Backup Manager validation unable to connect to D2D using admin credentials");
                    if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** Backup Manager validation unable to connect to D2D using admin credentials");
                }


            }
            catch { 
               
                    // The catch has no filter, so any exception from the connection attempt adds
                    // this single message and the method goes on.
                    messages.Add("Backup Manager validation caught exception connecting to D2D using admin credentials");
                    if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** Backup Manager validation caught exception connecting to D2D using admin credentials");
               
            }

            // This block and the three below catch only SoapException. Any other exception leaves
            // the method at once, skipping the later checks and the joined summary.
            try
            {
                // Empty destination fields are reported even when the connection failed.
                if (string.IsNullOrEmpty(d2dConfig.BackupConfig.UserName))
                {
                    messages.Add("Backup destination username is not set");
                    if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** Backup destination username is not set");
                }
                if (string.IsNullOrEmpty(d2dConfig.BackupConfig.Password))
                {
                    messages.Add("Backup destination password is not set");
                    if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** Backup destination password is not set");
                }
                if (string.IsNullOrEmpty(d2dConfig.BackupConfig.Destination))
                {
                    messages.Add("Backup destination path is not set");
                    if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** Backup destination path is not set");
                }

                // A false result from the path check is only logged. Only a SoapException thrown
                // by it adds a message.
                if (backupManagerConnectionInited)
                {
                    // we know backup manager connection is ok, so test if path exists
                    checkRemotePathExists(
                        d2dConfig.BackupConfig.UserName,
                        d2dConfig.BackupConfig.Password,
                        d2dConfig.BackupConfig.Destination
                    );
                   
                }

            }
            catch (System.Web.Services.Protocols.SoapException e)
            {
                // The server's message is included, and the stack trace goes only to the log.
                messages.Add("Backup Manager validation failed for backup destination: " + e.Message);
                if (Logger.IsErrorEnabled) { 
                    Logger.ErrorFormat("BackupManager validation failed for backup destination: {0}", e.Message);
                    Logger.ErrorFormat("D2D server exception: {0}", e.StackTrace);
                }
            }


            // archive to drive
            try
            {
                // Drive copies are checked only when archiving after backup and archiving to a
                // drive are both enabled.
                if (d2dConfig.ArchiveConfig.ArchiveAfterBackup && d2dConfig.ArchiveConfig.ArchiveToDrive)
                {
                    if (Logger.IsDebugEnabled) Logger.Debug("ApplyConfig - Performing extra profile validation for archive to drive destination");
                    if (string.IsNullOrEmpty(d2dConfig.ArchiveConfig.ArchiveDestinationUserName))
                    {
                        messages.Add("File Copy destination username is not set");
                        if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** File Copy destination username is not set");
                    }
                    if (string.IsNullOrEmpty(d2dConfig.ArchiveConfig.ArchiveDestinationPassword))
                    {
                        messages.Add("File Copy destination password is not set");
                        if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** File Copy destination password is not set");
                    }
                    if (string.IsNullOrEmpty(d2dConfig.ArchiveConfig.ArchiveToDrivePath))
                    {
                        messages.Add("File Copy destination path is not set");
                        if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** File Copy destination path is not set");
                    }
                    
                    if (backupManagerConnectionInited)
                    {
                        // we know backup manager connection is ok, so test if path exists
                        checkRemotePathExists(
                            d2dConfig.ArchiveConfig.ArchiveDestinationUserName,
                            d2dConfig.ArchiveConfig.ArchiveDestinationPassword,
                            d2dConfig.ArchiveConfig.ArchiveToDrivePath
                        );
                        
                    }
                }
            }
            catch (System.Web.Services.Protocols.SoapException e)
            {
                // Same handling as the backup destination, with a File Copy prefix on the message.
                messages.Add("Backup Manager validation failed for File Copy destination: " + e.Message);
                if (Logger.IsErrorEnabled) { 
                    Logger.ErrorFormat("BackupManager validation failed for File Copy destination: {0}", e.Message);
                    Logger.ErrorFormat("D2D server exception: {0}", e.StackTrace);
                }
            }

            // This check is outside any try, so a null source or filter array would throw straight
            // to ApplyConfig.
            if (d2dConfig.ArchiveConfig.ArchiveAfterBackup)
            {
                // Archiving enabled with no copy policies at all adds one message.
                if (d2dConfig.ArchiveConfig.ArchiveSourceConfigs.Length == 0)
                {
                    messages.Add("File Copy is enabled but there are no valid Copy Policies defined");
                    if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** File Copy is enabled but there are no valid Copy Policies defined");
                }
                else
                {
                    // Each policy is checked separately, so several empty policies give several
                    // lines.
                    for (int i = 0; i < d2dConfig.ArchiveConfig.ArchiveSourceConfigs.Length; i++)
                    {
                        // A policy with no filter rules is reported by its SourcePath.
                        if (d2dConfig.ArchiveConfig.ArchiveSourceConfigs[i].ArchiveSrcFiltersConfig.Length == 0)
                        {
                            messages.Add("File Copy Policy for source path [" +  d2dConfig.ArchiveConfig.ArchiveSourceConfigs[i].SourcePath +  "] has no rules defined");
                            if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** File Copy Policy for source path [" + d2dConfig.ArchiveConfig.ArchiveSourceConfigs[i].SourcePath + "] has no rules defined");
                        }
                    }
                }
            }

            // archive to cloud
            try
            {
                // The cloud test needs both flags and a working admin connection. Without the
                // connection it is skipped silently.
                if (d2dConfig.ArchiveConfig.ArchiveAfterBackup && d2dConfig.ArchiveConfig.ArchiveToCloud)
                {
                    if (Logger.IsDebugEnabled) Logger.Debug("ApplyConfig - Performing extra profile validation for archive to cloud destination");
                    // A false result from the cloud test adds a message here. checkCloudConfig has
                    // already logged it.
                    if (backupManagerConnectionInited && !checkCloudConfig(
                    d2dConfig.BackupConfig.AdminUserName,
                    d2dConfig.BackupConfig.AdminPassword,
                    d2dConfig.ArchiveConfig.CloudConfig)) {
                        messages.Add("Backup Manager validation failed for Cloud Configuration");
                    }
                }
            }
            catch (System.Web.Services.Protocols.SoapException e)
            {
                // A SOAP fault from the cloud test is reported with the server's message.
                messages.Add("Backup Manager validation failed for Cloud Configuration: " + e.Message);
                if (Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat("BackupManager validation failed for Cloud destination: {0}", e.Message);
                    Logger.ErrorFormat("D2D server exception: {0}", e.StackTrace);
                }
            }


            // Export Destination
            try
            {
                // Export destinations are checked only when scheduled export is enabled.
                if (d2dConfig.ScheduledExportConfig.EnableExportSchedule)
                {
                    if (Logger.IsDebugEnabled)
                        Logger.Debug("ApplyConfig - Performing extra profile validation for scheduled export destination");
                    if (string.IsNullOrEmpty(d2dConfig.ScheduledExportConfig.DestinationUserName))
                    {
                        messages.Add("Copy Recovery Point destination username is not set");
                        if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** Copy Recovery Point destination username is not set");
                    }
                    if (string.IsNullOrEmpty(d2dConfig.ScheduledExportConfig.DestinationPassword))
                    {
                        messages.Add("Copy Recovery Point destination password is not set");
                        if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** Copy Recovery Point destination password is not set");
                    }
                    if (string.IsNullOrEmpty(d2dConfig.ScheduledExportConfig.Destination))
                    {
                        messages.Add("Copy Recovery Point destination path is not set");
                        if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** Copy Recovery Point destination path is not set");
                    }
                    // Runs the same path check as the backup destination, with the export
                    // credentials.
                    if (backupManagerConnectionInited)
                    {
                        // we know backup manager connection is ok, so test if path exists
                        checkRemotePathExists(
                            d2dConfig.ScheduledExportConfig.DestinationUserName,
                            d2dConfig.ScheduledExportConfig.DestinationPassword,
                            d2dConfig.ScheduledExportConfig.Destination
                        );
                    }
                }
            }
            catch (System.Web.Services.Protocols.SoapException e)
            {
                // A SOAP fault from the export path check adds its own message.
                messages.Add("Backup Manager validation failed for Copy Recovery Point destination: " + e.Message);
                if (Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat("BackupManager validation failed for Copy Recovery Point destination: {0}", e.Message);
                    Logger.ErrorFormat("D2D server exception: {0}", e.StackTrace);
                }
            }



            // Any collected message makes the profile invalid, and ApplyConfig then skips the
            // submit.
            if (messages.Count > 0)
            {
                // Built by joining the messages in the order they were added.
                string validationErrorSummary = "";
                bool isFirst = true;
                // For example, messages "A" and "B" give "A$$$$$B".
                foreach (string message in messages)
                {
                    if (isFirst)
                        validationErrorSummary = message;
                    else
                        validationErrorSummary = validationErrorSummary + "$$$$$" + message;
                    isFirst = false;
                }
                // A plain Exception carries the joined text.
                Exception ex = new Exception(validationErrorSummary);
                if (Logger.IsErrorEnabled) Logger.ErrorFormat("ApplyConfig *** ERROR *** Validation Exception: {0}", ex.Message);
                // Caught by ApplyConfig, which stores the text as the ApplyingConfig message.
                throw ex;
            }

            if (Logger.IsDebugEnabled) Logger.Debug("ApplyConfig - extra profile validation successful");
        }

        /// <summary>
        /// Same checks as extraValidationForProfileSettings, reading the newer profile type. The
        /// connection and path checks go through the same D2DClientObj helpers, and only the cloud
        /// test uses D2D17ClientObj.
        /// </summary>
        private void extraValidationForProfileSettings17(IntegratedBackupD2D17Client.IntegratedBackupD2D17Config d2dConfig)
        {
            if (Logger.IsDebugEnabled) Logger.Debug("ApplyConfig - Performing extra profile validation");

            // One line per failed check, joined at the end exactly as in the older method.
            List<string> messages = new List<string>();
            bool backupManagerConnectionInited = false;

            // backup destination
            try
            {
                if (string.IsNullOrEmpty(d2dConfig.BackupConfig.AdminUserName))
                {
                    messages.Add("Backup admin username is not set");
                    if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** Backup admin username is not set");
                }
                if (string.IsNullOrEmpty(d2dConfig.BackupConfig.AdminPassword))
                {
                    messages.Add("Backup admin password is not set");
                    if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** Backup admin password is not set");
                }

                // Connects with the profile's admin credentials through initD2DConn.
                backupManagerConnectionInited = initD2DConn(d2dConfig.BackupConfig.AdminUserName, d2dConfig.BackupConfig.AdminPassword);

                if (!backupManagerConnectionInited)
                {
                    messages.Add("Backup Manager validation unable to connect to D2D using admin credentials");
                    if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** Backup Manager validation unable to connect to D2D using admin credentials");
                }

            }
            catch
            {

                // Any exception while connecting adds one message, and the checks go on with the
                // connection flag still false.
                messages.Add("Backup Manager validation caught exception connecting to D2D using admin credentials");
                if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** Backup Manager validation caught exception connecting to D2D using admin credentials");

            }

            // The blocks from here on catch only SoapException. Other exceptions reach ApplyConfig
            // directly.
            try
            {
                if (string.IsNullOrEmpty(d2dConfig.BackupConfig.UserName))
                {
                    messages.Add("Backup destination username is not set");
                    if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** Backup destination username is not set");
                }
                if (string.IsNullOrEmpty(d2dConfig.BackupConfig.Password))
                {
                    messages.Add("Backup destination password is not set");
                    if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** Backup destination password is not set");
                }
                if (string.IsNullOrEmpty(d2dConfig.BackupConfig.Destination))
                {
                    messages.Add("Backup destination path is not set");
                    if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** Backup destination path is not set");
                }

                // Runs only after a successful connection. A false result is only logged.
                if (backupManagerConnectionInited)
                {
                    // we know backup manager connection is ok, so test if path exists
                    checkRemotePathExists(
                        d2dConfig.BackupConfig.UserName,
                        d2dConfig.BackupConfig.Password,
                        d2dConfig.BackupConfig.Destination
                    );

                }

            }
            catch (System.Web.Services.Protocols.SoapException e)
            {
                messages.Add("Backup Manager validation failed for backup destination: " + e.Message);
                if (Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat("BackupManager validation failed for backup destination: {0}", e.Message);
                    Logger.ErrorFormat("D2D server exception: {0}", e.StackTrace);
                }
            }


            // archive to drive
            try
            {
                // Drive copies are checked only when archiving after backup and archiving to a
                // drive are both on.
                if (d2dConfig.ArchiveConfig.ArchiveAfterBackup && d2dConfig.ArchiveConfig.ArchiveToDrive)
                {
                    if (Logger.IsDebugEnabled) Logger.Debug("ApplyConfig - Performing extra profile validation for archive to drive destination");
                    if (string.IsNullOrEmpty(d2dConfig.ArchiveConfig.ArchiveDestinationUserName))
                    {
                        messages.Add("File Copy destination username is not set");
                        if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** File Copy destination username is not set");
                    }
                    if (string.IsNullOrEmpty(d2dConfig.ArchiveConfig.ArchiveDestinationPassword))
                    {
                        messages.Add("File Copy destination password is not set");
                        if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** File Copy destination password is not set");
                    }
                    if (string.IsNullOrEmpty(d2dConfig.ArchiveConfig.ArchiveToDrivePath))
                    {
                        messages.Add("File Copy destination path is not set");
                        if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** File Copy destination path is not set");
                    }

                    if (backupManagerConnectionInited)
                    {
                        // we know backup manager connection is ok, so test if path exists
                        checkRemotePathExists(
                            d2dConfig.ArchiveConfig.ArchiveDestinationUserName,
                            d2dConfig.ArchiveConfig.ArchiveDestinationPassword,
                            d2dConfig.ArchiveConfig.ArchiveToDrivePath
                        );

                    }
                }
            }
            catch (System.Web.Services.Protocols.SoapException e)
            {
                messages.Add("Backup Manager validation failed for File Copy destination: " + e.Message);
                if (Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat("BackupManager validation failed for File Copy destination: {0}", e.Message);
                    Logger.ErrorFormat("D2D server exception: {0}", e.StackTrace);
                }
            }

            // Not wrapped in a try, so a null policy or filter array reaches ApplyConfig as an
            // exception.
            if (d2dConfig.ArchiveConfig.ArchiveAfterBackup)
            {
                if (d2dConfig.ArchiveConfig.ArchiveSourceConfigs.Length == 0)
                {
                    messages.Add("File Copy is enabled but there are no valid Copy Policies defined");
                    if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** File Copy is enabled but there are no valid Copy Policies defined");
                }
                else
                {
                    for (int i = 0; i < d2dConfig.ArchiveConfig.ArchiveSourceConfigs.Length; i++)
                    {
                        if (d2dConfig.ArchiveConfig.ArchiveSourceConfigs[i].ArchiveSrcFiltersConfig.Length == 0)
                        {
                            messages.Add("File Copy Policy for source path [" + d2dConfig.ArchiveConfig.ArchiveSourceConfigs[i].SourcePath + "] has no rules defined");
                            if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** File Copy Policy for source path [" + d2dConfig.ArchiveConfig.ArchiveSourceConfigs[i].SourcePath + "] has no rules defined");
                        }
                    }
                }
            }

            // archive to cloud
            try
            {
                if (d2dConfig.ArchiveConfig.ArchiveAfterBackup && d2dConfig.ArchiveConfig.ArchiveToCloud)
                {
                    if (Logger.IsDebugEnabled) Logger.Debug("ApplyConfig - Performing extra profile validation for archive to cloud destination");
                    // The cloud test here goes through checkCloudConfig17 and the newer manager.
                    if (backupManagerConnectionInited && !checkCloudConfig17(
                    d2dConfig.BackupConfig.AdminUserName,
                    d2dConfig.BackupConfig.AdminPassword,
                    d2dConfig.ArchiveConfig.CloudConfig))
                    {
                        messages.Add("Backup Manager validation failed for Cloud Configuration");
                    }
                }
            }
            catch (System.Web.Services.Protocols.SoapException e)
            {
                messages.Add("Backup Manager validation failed for Cloud Configuration: " + e.Message);
                if (Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat("BackupManager validation failed for Cloud destination: {0}", e.Message);
                    Logger.ErrorFormat("D2D server exception: {0}", e.StackTrace);
                }
            }


            // Export Destination
            try
            {
                // The same export checks as the older method, applied to the newer profile.
                if (d2dConfig.ScheduledExportConfig.EnableExportSchedule)
                {
                    if (Logger.IsDebugEnabled)
                        Logger.Debug("ApplyConfig - Performing extra profile validation for scheduled export destination");
                    if (string.IsNullOrEmpty(d2dConfig.ScheduledExportConfig.DestinationUserName))
                    {
                        messages.Add("Copy Recovery Point destination username is not set");
                        if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** Copy Recovery Point destination username is not set");
                    }
                    if (string.IsNullOrEmpty(d2dConfig.ScheduledExportConfig.DestinationPassword))
                    {
                        messages.Add("Copy Recovery Point destination password is not set");
                        if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** Copy Recovery Point destination password is not set");
                    }
                    if (string.IsNullOrEmpty(d2dConfig.ScheduledExportConfig.Destination))
                    {
                        messages.Add("Copy Recovery Point destination path is not set");
                        if (Logger.IsErrorEnabled) Logger.Error("ApplyConfig *** ERROR *** Copy Recovery Point destination path is not set");
                    }
                    if (backupManagerConnectionInited)
                    {
                        // we know backup manager connection is ok, so test if path exists
                        checkRemotePathExists(
                            d2dConfig.ScheduledExportConfig.DestinationUserName,
                            d2dConfig.ScheduledExportConfig.DestinationPassword,
                            d2dConfig.ScheduledExportConfig.Destination
                        );
                    }
                }
            }
            catch (System.Web.Services.Protocols.SoapException e)
            {
                messages.Add("Backup Manager validation failed for Copy Recovery Point destination: " + e.Message);
                if (Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat("BackupManager validation failed for Copy Recovery Point destination: {0}", e.Message);
                    Logger.ErrorFormat("D2D server exception: {0}", e.StackTrace);
                }
            }
            // Any message stops the submit through the exception below.
            if (messages.Count > 0)
            {
                string validationErrorSummary = "";
                bool isFirst = true;
                // Builds the same joined string as the older method. Here isFirst is reset inside
                // the first branch.
                foreach (string message in messages)
                {
                    // The first message starts the string, and each later one is appended after
                    // "$$$$$".
                    if (isFirst)
                    {
                        validationErrorSummary = message;
                        isFirst = false;
                    }
                    else
                        validationErrorSummary = validationErrorSummary + "$$$$$" + message;

                }
                // The joined text becomes the exception message that ApplyConfig stores.
                Exception ex = new Exception(validationErrorSummary);
                if (Logger.IsErrorEnabled) Logger.ErrorFormat("ApplyConfig *** ERROR *** Validation Exception: {0}", ex.Message);
                throw ex;
            }

            if (Logger.IsDebugEnabled) Logger.Debug("ApplyConfig - extra profile validation successful");
        }
        /// <summary>
        /// Older-profile cloud test. It returns the manager's result and logs a failure.
        /// </summary>
        private bool checkCloudConfig(string username, string password, IntegratedBackupD2DClient.IntegratedBackupD2DCloudConfig cloudConfig)
        {
            // Tests the archive cloud destination with the admin credentials. Exceptions go to the
            // caller.
            bool testResult = D2DClientObj.testCloudConnection(username, password, cloudConfig.ArchiveCloudDest);
            if (!testResult)
            {
                if (Logger.IsErrorEnabled) Logger.Error("Cloud Configuration failed to validate");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Newer-profile cloud test, the same as checkCloudConfig but through D2D17ClientObj.
        /// </summary>
        private bool checkCloudConfig17(string username, string password, IntegratedBackupD2D17Client.IntegratedBackupD2D17CloudConfig cloudConfig)
        {
            // Uses the newer manager, with the admin credentials and the cloud destination from
            // the newer profile.
            bool testResult = D2D17ClientObj.testCloudConnection(username, password, cloudConfig.ArchiveCloudDest);
            if (!testResult)
            {
                if (Logger.IsErrorEnabled) Logger.Error("Cloud Configuration failed to validate");
                return false;
            }
            return true;
        }
        // Must at least initialize connection so not NULL
        private bool initD2DConn(string username, string password)
        {
            // Returns the manager's result directly. Any exception reaches the caller's catch-all.
            return D2DClientObj.initializeD2DConnection(username, password);
        }
        /// <summary>
        /// Nothing is returned. A failed check is only logged, and only a thrown SoapException
        /// reaches the callers' catch blocks.
        /// </summary>
        private void checkRemotePathExists(string username, string password, string remotePath)
        {
            // The path is checked with an empty second argument and the destination's own
            // credentials.
            bool testResult = D2DClientObj.validateDestinationParam(remotePath, "", username, password);
            // A false result writes only an error log line.
            if (!testResult)
            {
                if (Logger.IsErrorEnabled) Logger.Error("Remote Path connection failed to validate");
            }
        }

        #endregion Apply D2D Profile to the System

        #region Maintain Branding

        /// <summary>
        /// Runs only for an installed product, and only after FrozenLicenseHandler returned false.
        /// </summary>
        private void MaintainBranding()
        {
            if (Logger.IsInfoEnabled) Logger.Info("MaintainBranding -  Started");
            // Any status other than Installed skips branding, with only a debug log line.
            if (IntegratedBackupConfig.Instance.InstallationStatus == IntegratedBackupMaint.IntegratedBackupInstallationStatus.Installed)
            {
                #region Validate MSI file and MAINTAIN/Apply BRANDING
                // Passes the ownership flag set earlier this pass by Validate_Download_Install.
                BrandingManagerObj.MaintainBranding(InstalledByBranovik);
                #endregion Validate MSI file and MAINTAIN BRANDING
            }
            else
            {
                if (Logger.IsDebugEnabled) Logger.DebugFormat("Current Status is: {0}. Skip Maintain Branding", IntegratedBackupConfig.Instance.InstallationStatus.ToString());
            }
            if (Logger.IsInfoEnabled) Logger.Info("MaintainBranding -  Completed");
        }//private void MaintainBranding()

        #endregion Maintain Branding

        #region Frozen Status Check
        /// <summary>
        /// Returns true only on a pass where Frozen is set and FrozenDateTime is still empty. That
        /// pass tries to freeze the product and makes ExecuteD2DRoutine skip branding, license and
        /// profile.
        /// </summary>
        private bool FrozenLicenseHandler()
        {
            try
            {
                // When the license is not frozen, the method falls through to the false result
                // below.
                if (IntegratedBackupConfig.Instance.Frozen)
                {
                    // Once a frozen time is recorded, later passes skip this block and return
                    // false.
                    if (!IntegratedBackupConfig.Instance.FrozenDateTime.HasValue)
                    {
                        if (Logger.IsWarnEnabled) Logger.Warn("Frozen flag detected.....");
                        //Check Current Frozen Status
                        try
                        {
                            // Uses the older profile type and D2DClientObj whatever product
                            // version is installed.
                            IntegratedBackupD2DClient.IntegratedBackupD2DConfig _IntegratedBackupD2DConfig = (IntegratedBackupD2DClient.IntegratedBackupD2DConfig)IntegratedBackupMaint.Instance.IntegratedBackupD2DConfig;
                            // True means the product still has to be frozen. False means it
                            // already is, and only the time is recorded.
                            if (D2DClientObj.validateFrozen(_IntegratedBackupD2DConfig))
                            {
                                // Freezes with the profile's admin credentials. If this returns
                                // false, no time is recorded and the next pass tries again.
                                if (D2DClientObj.freezeD2D(
                                            _IntegratedBackupD2DConfig,
                                            _IntegratedBackupD2DConfig.BackupConfig.AdminUserName,
                                            _IntegratedBackupD2DConfig.BackupConfig.AdminPassword
                                            ))
                                {
                                    // Recording the time marks the freeze as done, so later passes
                                    // return false.
                                    IntegratedBackupConfig.Instance.FrozenDateTime = DateTime.Now;
                                    if (Logger.IsInfoEnabled) Logger.Info("License set as FROZEN. " + IntegratedBackupConfig.Instance.FrozenDateTime.Value.ToString("dd-MMM-yyyy HH:mm"));
                                }
                            }
                            else
                            {
                                // The product was already frozen, so only the current time is
                                // stored.
                                IntegratedBackupConfig.Instance.FrozenDateTime = DateTime.Now;
                                if (Logger.IsInfoEnabled) Logger.Info("License was set as FROZEN already. Updating the Frozen time as current time " + IntegratedBackupConfig.Instance.FrozenDateTime.Value.ToString("dd-MMM-yyyy HH:mm"));
                            }
                        }
                        catch (Exception FreezeEx)
                        {
                            // A failure is logged and the method still returns true, so this pass
                            // skips the apply steps.
                            if (Logger.IsErrorEnabled) Logger.ErrorFormat("FrozenLicenseHandler Failed: {0}", FreezeEx);
                        }

                        // Returned whenever the frozen block ran, even after a failed freeze.
                        return true;
                    }
                }
                // Logged on every false path, including a frozen license whose time is already
                // recorded.
                if (Logger.IsInfoEnabled) Logger.InfoFormat("Current Status is: {0}. Skip Frozen License Handler", IntegratedBackupConfig.Instance.InstallationStatus.ToString());
                return false;
            }  
            catch (Exception FrozenHandlerEx)
            {
                if (Logger.IsErrorEnabled) Logger.ErrorFormat("FrozenLicenseHandler -  Exception:{0}", FrozenHandlerEx);
                // An exception outside the inner try returns false, so the apply steps run. They
                // then check Frozen themselves.
                return false;
            }
        }//private bool FrozenLicenseHandler()

        #endregion Frozen Status Check

        #region Command Line Utilities

        /// <summary>
        /// The argument set comes from the installer's file version, as chosen in InstallD2DMain.
        /// </summary>
        private string BuildCommandLineArguments(D2DClientFactory.SupportedVersion d2dSupportedVersion)
        {
            // Read only to decide on quoting. The string.Format calls below read the password from
            // config again.
            string myPassword = IntegratedBackupConfig.Instance.IntegratedBackupPassword;
            // Seventeen uses dash-style switches and the older set uses slash-style switches.
            if (d2dSupportedVersion == D2DClientFactory.SupportedVersion.Seventeen)
            {
                Logger.Trace("Getting command line arguments for D2D-17");

                // A password containing a space is wrapped in double quotes, for example
                // -Password:"my pass". Other characters are passed as they are.
                if (myPassword.Contains(" "))
                {
                    if (Logger.IsDebugEnabled) Logger.Debug("D2D Installer Command Line Arguments -  using quotes around password");
                    // Silent install of the agent product with the configured user and a quoted
                    // password.
                    return string.Format("-s -a -q -Products:Agent -User:{0} -Password:\"{1}\""
                                , IntegratedBackupConfig.Instance.IntegratedBackupUser
                                , IntegratedBackupConfig.Instance.IntegratedBackupPassword);
                }
                else
                {
                    if (Logger.IsDebugEnabled) Logger.Debug("D2D Installer Command Line Arguments -  no quotes around password");
                    string myCommand = string.Format("-s -a -q -Products:Agent -User:{0} -Password:{1}"
                                , IntegratedBackupConfig.Instance.IntegratedBackupUser
                                , IntegratedBackupConfig.Instance.IntegratedBackupPassword);
                    return myCommand;
                }
            }
            else
            {
                // The older installer takes AdminUser and AdminPwd switches.
                Logger.Trace("Getting command line arguments for D2D-16");

                // The same space rule as the newer set: a space means the password is quoted.
                if (myPassword.Contains(" "))
                {
                    if (Logger.IsDebugEnabled) Logger.Debug("D2D Installer Command Line Arguments -  using quotes around password");
                    // The quoted password goes in the AdminPwd switch.
                    return string.Format("/s -a /i /AdminUser:{0} /AdminPwd:\"{1}\""
                                , IntegratedBackupConfig.Instance.IntegratedBackupUser
                                , IntegratedBackupConfig.Instance.IntegratedBackupPassword);
                }
                else
                {
                    if (Logger.IsDebugEnabled) Logger.Debug("D2D Installer Command Line Arguments -  no quotes around password");
                    return string.Format("/s -a /i /AdminUser:{0} /AdminPwd:{1}"
                                , IntegratedBackupConfig.Instance.IntegratedBackupUser
                                , IntegratedBackupConfig.Instance.IntegratedBackupPassword);
                }
            }
        }

        /// <summary>
        /// The patch arguments are fixed and do not depend on version or credentials.
        /// </summary>
        private string BuildCommandLineArgumentsPatch()
        {
            // Gives the literal /s /v"/s".
            return "/s /v\"/s\"";
        }

        /// <summary>
        /// Logs at warn level, so the numbered checkpoints appear even when info logging is off.
        /// </summary>
        private void LogCurrentStatus(string id)
        {
            // Shows the checkpoint id together with the status at that moment.
            if (Logger.IsWarnEnabled) Logger.WarnFormat("#{0} Current Status: {1}", id, IntegratedBackupConfig.Instance.InstallationStatus);
        }

        /// <summary>
        /// Returns a null command when no uninstall key or value is found. Otherwise it returns a
        /// full command for the newer product, or msiexec arguments for the older one.
        /// </summary>
        private string BuildUninstallCommandArguments()
        {
            // IsD2D17Version decides the display name, and this method calls it again below.
            string myKeyDisplayName = GetDisplayName();

            if (Logger.IsDebugEnabled) Logger.DebugFormat("Looking up D2D Uninstaller Key using DisplayName: {0}", myKeyDisplayName);

            // The newer product's key is looked up by its display name.
            string myUninstallProductKey = myKeyDisplayName;
            // The older display name is replaced by a fixed product key for the lookup. The
            // comparison ignores case.
            if (string.Compare(myKeyDisplayName, "CA ARCserve D2D", true) == 0)
            {
                myUninstallProductKey = @"{97270DB5-DB8F-467F-9C52-1AF57C55EA60}";
            }

            string myUninstallCommandString = string.Empty;

            Microsoft.Win32.RegistryKey localMachineRegKey = null;
            try
            {
                // Opened with the 32-bit registry view, so on 64-bit Windows only the 32-bit
                // Uninstall entries are searched.
                localMachineRegKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);
                // A missing key leaves the command empty, which gives a null result below.
                Microsoft.Win32.RegistryKey d2dKey = localMachineRegKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + myUninstallProductKey);
                if (d2dKey != null)
                {
                    // A missing UninstallString value also leaves the command empty.
                    object myValue = d2dKey.GetValue("UninstallString");
                    if (myValue != null)
                    {
                        myUninstallCommandString = myValue.ToString();
                    }//if(myValue != null)
                    // The subkey is closed only when it was opened. The base key is closed in
                    // finally.
                    d2dKey.Close();
                }//if(d2dKey != null)
            }//try
            catch (Exception registryEx)
            {
                // Registry errors are logged and treated like a missing key.
                if (Logger.IsErrorEnabled) Logger.ErrorFormat("Caught Exception looking up uninstall key for {0}. Exception message: {1}", myKeyDisplayName, registryEx.Message);
            }
            finally
            {
                // Runs whether or not the lookup succeeded.
                if (localMachineRegKey != null)
                    localMachineRegKey.Close();
            }

            // Null tells UnInstallD2D to record UninstallationFailed.
            if (string.IsNullOrEmpty(myUninstallCommandString))
            {
                if (Logger.IsErrorEnabled) Logger.Error("Lookup of D2D Uninstaller Key Failed - unable to find key");
                return null;
            }

            // Runs IsD2D17Version again, so the registry is re-read here as well.
            if (IsD2D17Version())
            {
                if (Logger.IsDebugEnabled) Logger.DebugFormat("Raw D2D Uninstall Key: [{0}]", myUninstallCommandString);

                // Typical value - 
                // C:\Program Files\arcserve Unified Data Protection\Uninstall.exe /all
                myUninstallCommandString = myUninstallCommandString.ToLower().Replace(" /all", "");
                if (Logger.IsDebugEnabled) Logger.DebugFormat("Clipped and lowercase D2D Uninstall Key: [{0}]", myUninstallCommandString);
                
                // The product code appended below depends on whether Windows is 64-bit.
                if (RegistryUtil.Is64BitWindows())
                {
                    // Quiet-mode and product switches are appended after exactly one space.
                    // UnInstallD2D relies on that space when it splits off the arguments.
                    myUninstallCommandString = string.Format("{0} /q /p {1}", myUninstallCommandString, "{CAAD1E08-FC33-462F-B5F8-DE9B765F2C1E}");
                }
                else
                {
                    myUninstallCommandString = string.Format("{0} /q /p {1}", myUninstallCommandString, "{CAAD8AEA-A455-4A9F-9B48-C3838976646A}");

                }
                if (Logger.IsDebugEnabled) Logger.DebugFormat("Rebuilt D2D Uninstall command using recommended parameters: [{0}]", myUninstallCommandString);

                // This full command, executable included, is split by UnInstallD2D.
                return myUninstallCommandString;    // For D2D 17, no need of appending msiexec parameters to the uninstall string
            }
            // For the older product, the value is lower-cased and "msiexec.exe " is removed,
            // leaving only the arguments. For example, "MsiExec.exe /X{id}" becomes "/x{id}".
            myUninstallCommandString = myUninstallCommandString.ToLower().Replace("msiexec.exe ", "");

            // REBOOT=ReallySuppress and /qn are standard msiexec options that suppress the reboot
            // and the user interface. A needed reboot is reported through exit code 3010 instead.
            return string.Format("{0} REBOOT=ReallySuppress /qn",
                myUninstallCommandString
                ); //Msiexec.exe

        }

        #endregion Command Line Utilities

        #region Setting Current Status
        /// <summary>
        /// Called by RebootHandler once a restart is detected. It maps the reboot state to the
        /// status that lets the next step run.
        /// </summary>
        private void SetCurrentStatus()
        {
            // After a restart, the three install and update reboot states become Installing. The
            // next Validate_Download_Install then re-evaluates and sets Installed when nothing is
            // left to do.
            if (IntegratedBackupConfig.Instance.InstallationStatus == IntegratedBackupMaint.IntegratedBackupInstallationStatus.InstallingRebootRequired
                || IntegratedBackupConfig.Instance.InstallationStatus == IntegratedBackupMaint.IntegratedBackupInstallationStatus.RebootRequiredBeforeInstall
                || IntegratedBackupConfig.Instance.InstallationStatus == IntegratedBackupMaint.IntegratedBackupInstallationStatus.UpdateRebootRequired)
            {
                if (Logger.IsInfoEnabled) Logger.InfoFormat("SetCurrentStatus(): Current Status Set to Installed from {0}", IntegratedBackupConfig.Instance.InstallationStatus);
                IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.Installing);
            }
            else if (IntegratedBackupConfig.Instance.InstallationStatus == IntegratedBackupMaint.IntegratedBackupInstallationStatus.UninstallingRebootRequired)
            {
                // A finished uninstall reboot becomes NotInstalled.
                if (Logger.IsInfoEnabled) Logger.InfoFormat("SetCurrentStatus(): Current Status Set to NotInstalled from {0}", IntegratedBackupConfig.Instance.InstallationStatus);
                IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.NotInstalled);
                // A disabled setting is reset to unknown, so later passes do not start the
                // uninstall again.
                if (IntegratedBackupConfig.Instance.Enabled == TriState.FalseState)
                {
                    IntegratedBackupConfig.Instance.Enabled = TriState.UnknownState;
                }
            }
            else
            {
                // Any other status is set to Unknown.
                if (Logger.IsInfoEnabled) Logger.InfoFormat("SetCurrentStatus(): Current Status Set to Unknown from {0}", IntegratedBackupConfig.Instance.InstallationStatus);
                IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.Unknown);
            }
        }//private void SetCurrentStatus()
        #endregion Setting Current Status

        #region ComponentStatusUpdate
        /// <summary>
        /// Sends the component version to the server only when it differs from the last version the
        /// server accepted and the product is installed.
        /// </summary>
        private void SendComponentStatusUpdate_IfRequired()
        {
            // The catalog version in this string form means no valid version is available, and
            // nothing is sent.
            string AllZeroComponentVersion = "0.0.0.0";
            // Compared with the product version to decide whether DisplayVersion carries a value.
            Version AllZeroComponentName = new Version(AllZeroComponentVersion);
            const string ComponentName = IntegratedBackupClient.BackupManagerTypeName;
            const string VersionKeyName = "Version";
            const string DisplayVersionKeyName = "DisplayVersion";

            try
            {
                // A fresh evaluator built from this pass's InstalledVersionInfo.
                InstallOrUpgradeEvaluator installOrUpgradeEvaluator = new InstallOrUpgradeEvaluator(Logger, InstalledVersionInfo);
                // The catalog-matched component version is reported, not the raw product version.
                string ComponentVersion = installOrUpgradeEvaluator.GetComponentVersionOnCatalogMatched().ToString();

                // A zero version is never sent and is not stored.
                if (ComponentVersion == AllZeroComponentVersion)
                {
                    if (Logger.IsWarnEnabled) Logger.WarnFormat("Component version is not valid [{0}] - Skip update.", ComponentVersion);
                    return;
                }


                if (LastComponentStatusUpdateValue != ComponentVersion
                    && IntegratedBackupConfig.Instance.InstallationStatus == IntegratedBackupMaint.IntegratedBackupInstallationStatus.Installed)
                {
                    // Stored before the send, so it is updated even if the server does not answer
                    // "ok".
                    IntegratedBackupConfig.Instance.InstalledComponentVersion = ComponentVersion;
                    //VersionItem
                    framework.serverproxy.T_Config VersionItem = new framework.serverproxy.T_Config
                    {
                        key1 = VersionKeyName,
                        values = new string[1] { ComponentVersion }
                    };

                    //DisplayVersionItem
                    framework.serverproxy.T_Config DisplayVersionItem = new framework.serverproxy.T_Config
                    {
                        key1 = DisplayVersionKeyName,
                        values =
                                InstalledVersionInfo.ProductVersion.CompareTo(AllZeroComponentName) > 0
                                ? new string[1] { InstalledVersionInfo.ProductVersion.ToString() }
                                : new string[1] { "" }
                    };

                    //ComponentName
                    framework.serverproxy.T_Config ComponentConfig = new framework.serverproxy.T_Config
                    {
                        key1 = ComponentName,
                        complexValues = new framework.serverproxy.T_Config[] { VersionItem, DisplayVersionItem }
                    };

                    string strReply = framework.rpc.ServerProxy.Instance.ComponentStatusUpdate(new framework.serverproxy.T_Config[] { ComponentConfig });
                    // Only "ok", compared without regard to case, counts as accepted. An empty or
                    // null reply is a failure.
                    if (!string.IsNullOrEmpty(strReply) && strReply.Equals("ok", StringComparison.OrdinalIgnoreCase))
                    {
                        // Remembered only after acceptance, so a rejected send is retried on the
                        // next pass.
                        LastComponentStatusUpdateValue = ComponentVersion;
                        if (Logger.IsDebugEnabled) Logger.DebugFormat("Component status update: ComponentVersion {0} Sent to N-central", ComponentVersion);
                        installOrUpgradeEvaluator.SetNCentralExpectedVersionParsed();
                    }
                    else
                    {
                        // The last accepted value is left unchanged, which makes the next pass
                        // send again.
                        if (Logger.IsDebugEnabled) Logger.Debug("Component status update failed. Will resume during the next maintenance cycle.");
                    }
                }
                else
                {
                    if (Logger.IsDebugEnabled) Logger.Debug("No change in version number. Skip updating the component version.");
                }
            }
            catch (Exception Ex)
            {
                // Exceptions are logged only. The pass ends without changing the last accepted
                // value.
                if (Logger.IsErrorEnabled) Logger.ErrorFormat("SendComponentStatusUpdate_IfRequired -  Exception:{0}", Ex);
            }
        }
        #endregion ComponentStatusUpdate
    }
}
