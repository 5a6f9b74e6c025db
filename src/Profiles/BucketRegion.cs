namespace dradaria.agent.IntegratedBackupMaintenance.Profiles
{
    using System;
    using System.Collections.Generic;
    using dradaria.agent.framework;

    /// <summary>
    /// Cloud bucket region sent with the profile. The reader copies Bucket_Region into
    /// FileBackupSettings.DestinitionCloudBucketSettingsRegion.
    /// </summary>
    public class BucketRegion
    {
        /// <summary>
        /// Filled by PopulateBucketRegion. The list is not read anywhere in this class.
        /// </summary>
        private List<string> bucketRegionKeys;

        public BucketRegion()
        {
            bucketRegionKeys = new List<string>();

            PopulateBucketRegion();
        }

        private String m_bucketRegion;

        /// <summary>
        /// bucketRegion
        /// </summary>
        private void PopulateBucketRegion()
        {
            bucketRegionKeys.Add("bucketRegion");
        }
        [ProfileKey("bucketRegion")]
        public String Bucket_Region
        {
            get { return m_bucketRegion; }
            set { m_bucketRegion = value; }
        }

    }
}
