/*
 * Stand-in for Windows' sign-in API (advapi32's LogonUser, LogonUserA, DuplicateToken,
 * RevertToSelf and kernel32's CloseHandle), which ImpersonateUser and Impersonation call.
 * Mono loads it for those DLL names through Telerik.FileManager.dll.config. LogonUser "logs on" a
 * local account of this machine by name and hands back its uid as the token, which Mono's
 * WindowsIdentity(token).Impersonate() switches the effective user to. The password is NOT
 * checked: this is no sign-in service, only what lets the library's impersonation run here.
 */
#include <errno.h>
#include <pwd.h>
#include <stdint.h>
#include <unistd.h>

#define ERROR_LOGON_FAILURE 1326

int LogonUser(const char *user, const char *domain, const char *password,
              int logonType, int logonProvider, intptr_t *token)
{
    struct passwd *account = user ? getpwnam(user) : NULL;
    (void)domain; (void)password; (void)logonType; (void)logonProvider;
    if (account == NULL) {
        errno = ERROR_LOGON_FAILURE;
        return 0;
    }
    *token = (intptr_t)account->pw_uid;
    return 1;
}

int LogonUserA(const char *user, const char *domain, const char *password,
               int logonType, int logonProvider, intptr_t *token)
{
    return LogonUser(user, domain, password, logonType, logonProvider, token);
}

int DuplicateToken(intptr_t token, int impersonationLevel, intptr_t *newToken)
{
    (void)impersonationLevel;
    *newToken = token;
    return 1;
}

/* Ends any impersonation of the process: back to the real user. */
int RevertToSelf(void)
{
    return seteuid(getuid()) == 0;
}

int CloseHandle(intptr_t handle)
{
    (void)handle;
    return 1;
}
