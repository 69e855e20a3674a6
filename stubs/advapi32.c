/* Stand-in for the advapi32.dll calls of UserLoginForDomain, built as libadvapi32.so beside the exe.
 * Windows sign-in is a service this machine does not have: LogonUser always refuses. */
#include <stdint.h>

int LogonUser(const char *lpszUserName, const char *lpszDomain, const char *lpszPassword,
              int dwLogonType, int dwLogonProvider, intptr_t *phToken)
{
    *phToken = 0;
    return 0;
}

int DuplicateToken(intptr_t hToken, int impersonationLevel, intptr_t *hNewToken)
{
    *hNewToken = 0;
    return 0;
}
