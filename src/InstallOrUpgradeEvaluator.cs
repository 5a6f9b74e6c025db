/*
 * Decides whether the backup product needs a full install, a patch install or nothing. It compares
 * the installed product and update versions with the SIS installer, SIS patch and catalog versions
 * reported by IntegratedBackupDownloader, and with the expected version held in
 * IntegratedBackupConfig. Construction already does work: it copies the installed versions, parses
 * the expected version and then runs ActionRequired through SetUpgradeFlag, which may rewrite
 * IntegratedBackupConfig.AllowUpgrade. The remaining public checks read the same versions and
 * singletons independently. SystemRequirementsMatched also records an error and a failed status
 * when its check fails.
 */
using System;
using System.Linq;
using dradaria.agent.IntegratedBackupMaintenance;
using dradaria.agent.framework;

namespace dradaria.agent.IntegratedBackupMaintenance
{
class InstallOrUpgradeEvaluator
    {
         private AgentLog logger;
         Version NCentralExpectedVersionParsed = new Version("0.0.0.0");
         Version currentlyInstalledVersion;
         Version currentlyInstalledUpdateVersion;
         /// <summary>
         /// SetNCentralExpectedVersionParsed must run last, because it reaches ActionRequired,
         /// which reads both installed versions copied here.
         /// </summary>
         public InstallOrUpgradeEvaluator(AgentLog _logger,D2DInstalledVersionInfo InstalledVersion)
         {
            logger=_logger;
            currentlyInstalledVersion = InstalledVersion.ProductVersion;
            currentlyInstalledUpdateVersion = InstalledVersion.UpdateVersion;
            SetNCentralExpectedVersionParsed();
         }

        public void SetNCentralExpectedVersionParsed()
        {
            if(logger.IsInfoEnabled)
                logger.InfoFormat("{0}: Value received from N-central:{1} , InstalledComponentVersionInConfig: {2}","NCentralExpectedVersionParsed",IntegratedBackupConfig.Instance.BackupManageVersionExpectedByNCentral,IntegratedBackupConfig.Instance.InstalledComponentVersion);
            // The parse and SetUpgradeFlag share one try. A malformed value such as 6.x therefore
            // skips the flag update entirely and leaves AllowUpgrade as it was. Exceptions from
            // SetUpgradeFlag are caught and logged the same way.
            try
            {
                if (!String.IsNullOrEmpty(IntegratedBackupConfig.Instance.BackupManageVersionExpectedByNCentral))
                {
                    NCentralExpectedVersionParsed = new Version(IntegratedBackupConfig.Instance.BackupManageVersionExpectedByNCentral);
                }
                SetUpgradeFlag();
            }
            catch (Exception exc)
            {
                if(logger.IsInfoEnabled)
                    logger.InfoFormat("{0}","NCentralExpectedVersionParsed: not able to parse the BackupManageVersionExpectedByNCentral. Exception:"+ exc.ToString());
            }
        }

        private void SetUpgradeFlag()
        {
            if (NCentralExpectedVersionParsed.Major>0 && (ActionRequired().Equals("NONE", StringComparison.OrdinalIgnoreCase)))
            {
                if (IntegratedBackupConfig.Instance.AllowUpgrade)
                {
                    if (logger.IsWarnEnabled)
                        logger.WarnFormat("{0}: Set AllowUpdate to {1} based on NCentralExpectedVersionParsed:{2}", "SetUpgradeFlag", false, NCentralExpectedVersionParsed);
                    IntegratedBackupConfig.Instance.AllowUpgrade = false;
                }
            }
            else
            {
                if (!IntegratedBackupConfig.Instance.AllowUpgrade)
                {
                    if (logger.IsWarnEnabled)
                        logger.WarnFormat("{0}: Set AllowUpdate to {1} based on NCentralExpectedVersionParsed:{2}", "SetUpgradeFlag", true, NCentralExpectedVersionParsed);
                    IntegratedBackupConfig.Instance.AllowUpgrade = true;
                }
            }
        }
         /// <summary>
         /// True whenever the installed version differs from the SIS installer version in either
         /// direction. Version.Equals returns false for null, so a missing SIS version also gives
         /// true.
         /// </summary>
         public bool NewVersionFoundOnSIS()
         {
             Version CurrentVersion = IntegratedBackupDownloader.Instance.GetInstallerSISVersion(ApplianceConfig.Instance.Is64Bit);
             if(logger.IsInfoEnabled) logger.InfoFormat("CurrentVersion from SIS: {0}",CurrentVersion);
             if (!(currentlyInstalledVersion.Equals(CurrentVersion)))
             {
                 return true;
             }
             return false;
         }

         /// <summary>
         /// A missing SIS patch version means no patch. Otherwise any difference from the installed
         /// update version, newer or older, counts.
         /// </summary>
         public bool NewPatchFoundInSIS()
         {
             Version CurrentVersion = IntegratedBackupDownloader.Instance.GetPatchSISVersion();
             if(logger.IsInfoEnabled) logger.InfoFormat("Current PatchVersion from SIS: {0}",CurrentVersion);
             if (CurrentVersion != null && (!(currentlyInstalledUpdateVersion.Equals(CurrentVersion))))
             {
                 return true;
             }
             return false;
         }

         /// <summary>
         /// Checked only when the installed version has Major above 0. The ProductName value under
         /// the customization registry key must match the expected brand, ignoring case. An
         /// exception, a missing value or another brand gives false.
         /// </summary>
         public bool IsBranovikD2DInstalled()
         {
             bool isD2DInstalled = false;

             String expectedBrandValue = "Backup Manager";

             if (currentlyInstalledVersion.Major > 0)
             {
                 try
                 {
                     String brandRegKey = IntegratedBackupClient.Instance.GetCustomizationRegistryLocation();
                     String brandValue = framework.util.RegistryUtil.ReadRegKey64((framework.util.RegistryUtil.Hive)Microsoft.Win32.RegistryHive.LocalMachine, brandRegKey, "ProductName");
                     if (brandValue != null && brandValue.Equals(expectedBrandValue, StringComparison.OrdinalIgnoreCase))
                     {
                         return true;
                     }
                 }
                 catch (Exception ex)
                 {
                     if (logger.IsErrorEnabled)
                         logger.ErrorFormat("IsBranovikD2DInstalled() Failed. Exception: {0}", ex);
                 }
             }
             if (logger.IsWarnEnabled)
                 logger.Warn("IsBranovikD2DInstalled() return FALSE.");
             return isD2DInstalled;
         }

         public bool IsCurrentVersionSupportedForUpgrade()
         {
             if (logger.IsInfoEnabled)
                 logger.InfoFormat("InstallationRequired() Found previous installed version: {0}. Checking to see if upgrade is supported.", currentlyInstalledVersion.ToString());

             // A comma-separated list of exact versions. Each entry is parsed with new Version, so
             // an empty setting or a malformed entry throws out of this method.
             String upgradeSupportedVersions = IntegratedBackupConfig.Instance.UpgradeSupportedVersions;
             String[] upgradeSupportedVersionArray = upgradeSupportedVersions.Split(',');
             Version upgradeSupportedVersionMatch = null;
             // Used only in the log message below.
             Version currentVersion = IntegratedBackupDownloader.Instance.GetInstallerSISVersion(ApplianceConfig.Instance.Is64Bit);
             // check to see if the currentlyInstalledVersion is a version supported
             // for an upgrade
             foreach (String upgradeSupportedVersion in upgradeSupportedVersionArray)
             {
                 upgradeSupportedVersionMatch = new Version(upgradeSupportedVersion);
                 // The == operator compares all four components, with unset ones as -1, so an
                 // entry of 6.0 does not match an installed 6.0.0.0.
                 if (currentlyInstalledVersion == upgradeSupportedVersionMatch)
                 {
                     if (logger.IsInfoEnabled)
                         logger.InfoFormat("InstallationRequired() Found version {0} which supports an upgrade to version {1} which is on SIS.", currentlyInstalledVersion.ToString(),
                             currentVersion.ToString());
                     return true;
                 }
             }
             if (logger.IsInfoEnabled)
                 logger.InfoFormat("InstallationRequired() Currently installed version, which is {0}, is not supported for an upgrade. The supported versions for an upgrade are: {1}", currentlyInstalledVersion.ToString(),
                     upgradeSupportedVersions);
             return false;
         }

         //CheckSystemRequirement
         public bool SystemRequirementsMatched()
         {
             // CheckOS always passes, so the result rests on free disk space.
             bool IsSystemCheckPassed = CheckOS() && CheckDiskAvailability();
             
             if (!IsSystemCheckPassed)
             {
                 // On failure the error is recorded under the Installing action, and
                 // InstallationFailed is passed to SetInstallationStatusIfRequired before
                 // returning.
                 IntegratedBackupErrorManager.Instance.SetErrorMessage(IntegratedBackupMaint.IntegratedBackupInstallationCurrentAction.Installing.ToString(), "System requirements not met");
                 IntegratedBackupMaint.Instance.SetInstallationStatusIfRequired(IntegratedBackupMaint.IntegratedBackupInstallationStatus.InstallationFailed);
                 return false;
             }

             return true;
         }

         private bool CheckOS()
         {
             return true;
         }

         private Boolean CheckDiskAvailability()
         {
             Double availDisk = 0;
             try
             {
                 // Converts bytes to MB: 5,368,709,120 bytes gives 5120.
                 availDisk = (framework.util.Utility.GetSystemDriveAvailableDiskSpace_Bytes() / (1024d * 1024d));
             }
             catch (Exception exc)
             {
                 if (logger.IsErrorEnabled)
                     logger.ErrorFormat("Error occured while calculating the DiskSpace Availability continue the installation. Exception: {0}", exc);
             }

             // If the size query threw, availDisk is still 0, so this fails whenever the
             // configured minimum is above 0.
             if (availDisk < IntegratedBackupConfig.Instance.MinimumDiskRequiredInMB)
             {
                if(logger.IsWarnEnabled)
                 logger.WarnFormat("Available disk space  {0} MB  is less than the required {1} MB, return False.", availDisk, IntegratedBackupConfig.Instance.MinimumDiskRequiredInMB);
                 return false;
             }
             return true;
         }

         /// <summary>
         /// Returns MAININSTALLER, UPDATEINSTALL or NONE. Nothing is chosen unless the catalog
         /// holds a version with Major above 0 and at least one of these holds: no expected version
         /// is set, the catalog version does not exceed the expected version, or nothing is
         /// installed yet (installed Major 0).
         /// </summary>
         public String ActionRequired()
         {
             if (logger.IsWarnEnabled)
                 logger.Warn("Starting to deduce action required.");

             String retValue = "NONE";
             Version currentVersion = IntegratedBackupDownloader.Instance.GetInstallerSISVersion(ApplianceConfig.Instance.Is64Bit);
             Version currentPatchVersion = IntegratedBackupDownloader.Instance.GetPatchSISVersion();
             Version componentVersionOnCatalog = GetComponentVersionOnCatalog();

             if (logger.IsWarnEnabled)
             {
                 if (currentVersion != null)
                     logger.WarnFormat("SIS version: {0}", currentVersion.ToString());
                 if (currentPatchVersion != null)
                     logger.WarnFormat("SIS patch version: {0}", currentPatchVersion.ToString());
                 if (currentlyInstalledVersion != null)
                     logger.WarnFormat("Currently installed version: {0}", currentlyInstalledVersion.ToString());
                 if (componentVersionOnCatalog != null)
                     logger.WarnFormat("Component version available in catalog (Generic Files): {0}", componentVersionOnCatalog.ToString());
                 if (NCentralExpectedVersionParsed != null)
                     logger.WarnFormat("N-Central expected version: {0}", NCentralExpectedVersionParsed.ToString());
             }

             if (componentVersionOnCatalog != null && componentVersionOnCatalog.Major > 0)
             {
                 if ((NCentralExpectedVersionParsed.Major == 0 || componentVersionOnCatalog <= NCentralExpectedVersionParsed) || (currentlyInstalledVersion.Major == 0))
                 {
                     // A newer full installer takes priority. The patch is considered only when
                     // the main version is not behind.
                     if (currentlyInstalledVersion < currentVersion)
                     {
                         retValue = "MAININSTALLER";
                     }
                     else if (currentVersion != null && currentlyInstalledVersion.Major == currentVersion.Major && currentlyInstalledVersion.Minor == currentVersion.Minor && currentlyInstalledVersion.Build < currentVersion.Build)
                     {
                         retValue = "MAININSTALLER";
                     }
                     else if (currentPatchVersion != null && currentlyInstalledUpdateVersion < currentPatchVersion)
                     {
                         retValue = "UPDATEINSTALL";
                     }
                 }
             }

             if (logger.IsWarnEnabled)
                 logger.WarnFormat("{0}: {1}", "Action required", retValue);
             return retValue;
         }

         /// <summary>
         /// Return component version on catalog
         /// </summary>
         /// <returns>Current Component Version on catalog</returns>
         private Version GetComponentVersionOnCatalog()
         {
             Version versionOnCatalog = new Version("0.0.0.0");
             String componentVersionFromCatalog = IntegratedBackupDownloader.Instance.GetInstalledComponentVersion();
             if (!String.IsNullOrEmpty(componentVersionFromCatalog))
             {
                 try
                 {
                     versionOnCatalog = new Version(componentVersionFromCatalog);
                 }
                 catch (Exception ex)
                 {
                     if (logger.IsErrorEnabled)
                         logger.ErrorFormat("{0}(): Exception :{1}", "GetComponentVersionOnCatalog", ex);
                 }
             }
             return versionOnCatalog;
         }
         
         public Version GetComponentVersionOnCatalogMatched()
         {
             Version versionOnCatalog = new Version("0.0.0.0");

             if (logger.IsInfoEnabled)
                 logger.InfoFormat("{0}(): {1} :{2}", "GetComponentVersionOnCatalogMatched", "currentlyInstalledVersion", currentlyInstalledVersion);
             
             // Get the Installer version based on currently Installed Version
             String componentVersionFromInstallerCatalog = IntegratedBackupDownloader.Instance.GetInstalledComponentVersion(currentlyInstalledVersion, "Installer");
             if (logger.IsInfoEnabled)
                 logger.InfoFormat("{0}(): {1} :{2}, {3}:{4}", "GetComponentVersionOnCatalogMatched", "Installer Component Version Available In Catalog", componentVersionFromInstallerCatalog,
                     "FileID", "Installer");
             
             // CHECK WHETHER THERE IS UPDATES FOR THE INSTALLED VERSION ALSO
             if (currentlyInstalledUpdateVersion.Major > 0)
             {
                 // Get the Update version based on currently Installed Version
                 String componentVersionFromUpdateCatalog = IntegratedBackupDownloader.Instance.GetInstalledComponentVersion(currentlyInstalledUpdateVersion, "Update");
                 if (logger.IsInfoEnabled)
                     logger.InfoFormat("{0}(): {1} :{2}, {3}:{4}", "GetComponentVersionOnCatalogMatched", "Update Component Version Available In Catalog", componentVersionFromUpdateCatalog, "FileID", "Update");
                 if (!String.IsNullOrEmpty(componentVersionFromUpdateCatalog))
                 {
                     // These two parses sit outside the try below and throw on a malformed value. A
                     // missing installer entry counts as 0.0.0.0, so the update version is taken.
                     Version componentVersionFromUpdateCatalogVersion = new Version(componentVersionFromUpdateCatalog);
                     Version componentVersionFromInstallerCatalogVersion = new Version(String.IsNullOrEmpty(componentVersionFromInstallerCatalog) ? "0.0.0.0" : componentVersionFromInstallerCatalog);
                     if (componentVersionFromUpdateCatalogVersion.CompareTo(componentVersionFromInstallerCatalogVersion) > 0)
                         componentVersionFromInstallerCatalog = componentVersionFromUpdateCatalog;
                 }
             }
             
             if (!String.IsNullOrEmpty(componentVersionFromInstallerCatalog))
             {
                 try
                 {
                     versionOnCatalog = new Version(componentVersionFromInstallerCatalog);
                 }
                 catch (Exception ex)
                 {
                     if (logger.IsErrorEnabled)
                         logger.ErrorFormat("{0}(): Exception :{1}", "GetComponentVersionOnCatalog", ex);
                 }
             }
             return versionOnCatalog;
         }
         
    }
}
