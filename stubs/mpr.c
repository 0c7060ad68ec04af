/* Stand-in for Windows' mpr.dll, built as libmpr.so beside EVMENO.exe so that Mono finds it.
 * The share is a local folder here, so WNetUseConnection accepts every connection. */
#include <stddef.h>

unsigned int WNetUseConnectionW(void *hwndOwner, void *lpNetResource, const void *lpPassword,
                                const void *lpUserId, unsigned int dwFlags, void *lpAccessName,
                                unsigned int *lpBufferSize, unsigned int *lpResult)
{
    if (lpResult != NULL)
        *lpResult = 0;
    return 0; /* NO_ERROR */
}
