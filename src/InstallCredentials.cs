/*
 * Carries a user name, domain name and password as plain public string fields.
 */
namespace dradaria.agent.IntegratedBackupMaintenance
{
    using dradaria.agent.framework.Common;
    using System.Runtime.CompilerServices;
    using System.Security;

    public class InstallCredentials
    {
        public string userName;
        public string domainName;
        public string secPass;
    }
}
