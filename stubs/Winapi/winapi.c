/* Stand-in for the Windows logon calls that Impersonator makes (advapi32 LogonUser, DuplicateToken,
 * DuplicateTokenEx and kernel32 CloseHandle), which Mono on Linux does not have. A Mono dllmap beside
 * the module maps them here. A token is the account's uid, which Mono's WindowsIdentity impersonates. */
#include <pwd.h>
#include <stdint.h>
#include <stddef.h>

/* Accepts an account that exists on this machine and hands back its uid; refuses any other. */
int LogonUser(const char *user, const char *domain, const char *password, int logonType, int provider, intptr_t *token)
{
    struct passwd *account = (user != NULL && *user != '\0') ? getpwnam(user) : NULL;
    (void)domain; (void)password; (void)logonType; (void)provider;
    if (account == NULL)
    {
        return 0;
    }
    *token = (intptr_t)account->pw_uid;
    return 1;
}

/* The duplicate of a token is the same uid. */
int DuplicateTokenEx(intptr_t token, unsigned int access, void *attributes, int level, int type, intptr_t *newToken)
{
    (void)access; (void)attributes; (void)level; (void)type;
    *newToken = token;
    return 1;
}

int DuplicateToken(intptr_t token, int level, intptr_t *newToken)
{
    (void)level;
    *newToken = token;
    return 1;
}

/* A uid holds nothing to release. */
int CloseHandle(intptr_t handle)
{
    (void)handle;
    return 1;
}
