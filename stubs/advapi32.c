/*
 * Stand-in for Windows' logon API (advapi32.dll), which this machine lacks: only the three calls
 * that GarmetroDocAthHelper makes, and CloseHandle, which it imports from kernel32.dll and which
 * this machine's Mono does not answer. stubs/advapi32.targets builds it into libadvapi32.so beside
 * GarmetroDocAthHelper.dll, where Mono's DllImport finds it; GarmetroDocAthHelper.dll.config maps
 * kernel32.dll to it.
 *
 * LogonUserA looks the account up among this machine's users and hands back its uid as the token;
 * Mono's WindowsIdentity(token).Impersonate() then makes that uid the effective one, and Undo()
 * sets it back. Domain and password are not checked: there is no domain controller here.
 */
#include <pwd.h>
#include <stddef.h>
#include <stdint.h>

int LogonUserA(const char *user, const char *domain, const char *password, int logonType, int logonProvider, intptr_t *token)
{
    struct passwd *account = user == NULL ? NULL : getpwnam(user);
    if (account == NULL)
        return 0;
    *token = (intptr_t)account->pw_uid;
    return 1;
}

int DuplicateToken(intptr_t token, int impersonationLevel, intptr_t *newToken)
{
    *newToken = token;
    return 1;
}

/* Mono's WindowsImpersonationContext.Undo() already restores the identity; nothing to drop here. */
int RevertToSelf(void)
{
    return 1;
}

/* A token is a uid: there is nothing to free. */
int CloseHandle(intptr_t handle)
{
    return 1;
}
