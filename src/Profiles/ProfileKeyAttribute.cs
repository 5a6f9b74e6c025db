using System;

namespace dradaria.agent.IntegratedBackupMaintenance.Profiles
{
    /// <summary>
    /// Attribute representing the name of a DOM key.
    /// </summary>
    public class ProfileKeyAttribute : Attribute
    {
        private readonly string name;

        /// <summary>
        /// The name should match the profile key string used in the corresponding Populate list.
        /// </summary>
        public ProfileKeyAttribute(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get
            {
                return name;
            }
        }
    }
}
