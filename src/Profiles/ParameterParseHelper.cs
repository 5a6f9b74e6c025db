namespace dradaria.agent.IntegratedBackupMaintenance.Profiles
{
    using System;
    using System.Collections.Generic;
    using dradaria.agent.framework;

    /// <summary>
    /// Knows which profile keys the server sends Base64 encoded: the password and secret keys of
    /// the profile sections. Keys are matched exactly and case sensitively.
    /// </summary>
    public class ParameterParseHelper
    {
        /// <summary>
        /// Filled by the Populate methods in the constructor.
        /// </summary>
        private List<string> base64Keys;

        public ParameterParseHelper()
        {
            base64Keys = new List<string>();

            PopulateMachineBackupKeys();
            PopulateRecoveryPointStorageKeys();
            PopulateCredentialsKeys();
            PopulateBackupShareKeys();
            PopulateFileBackupKeys();
        }

        /// <summary>
        /// Profile.Admin.password
        /// Profile.Destination.password
        /// </summary>
        private void PopulateMachineBackupKeys()
        {
            base64Keys.Add("Profile.Admin.password");
            base64Keys.Add("Profile.Destination.password");
        }

        /// <summary>
        /// Profile.CopyRecoveryPoint.password
        /// </summary>
        private void PopulateRecoveryPointStorageKeys()
        {
            base64Keys.Add("Profile.CopyRecoveryPoint.password");
        }

        /// <summary>
        /// probeAccountPassword
        /// </summary>
        private void PopulateCredentialsKeys()
        {
            base64Keys.Add("probeAccountPassword");
        }

        /// <summary>
        /// backupSharePassword
        /// </summary>
        private void PopulateBackupShareKeys()
        {
            base64Keys.Add("backupSharePassword");
        }

        /// <summary>
        /// Profile.FileCopy.Destinition.Password
        /// Profile.FileCopy.Destinition.Cloud.secretAccessKey
        /// Profile.FileCopy.Destinition.Proxy.Password
        /// Profile.FileCopy.Encryption.password
        /// </summary>
        private void PopulateFileBackupKeys()
        {
            base64Keys.Add("Profile.FileCopy.Destinition.Password");
            base64Keys.Add("Profile.FileCopy.Destinition.Cloud.secretAccessKey");
            base64Keys.Add("Profile.FileCopy.Destinition.Proxy.Password");
            base64Keys.Add("Profile.FileCopy.Encryption.password");
        }

        /// <summary>
        /// True when the value of this key arrives Base64 encoded. A null key returns false.
        /// </summary>
        public bool isKeyInBase64List(string key)
        {
            return base64Keys.Contains(key);
        }

    }
}
