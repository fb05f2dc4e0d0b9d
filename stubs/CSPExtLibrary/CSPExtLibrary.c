/*
 * Stand-in for CSPExtLibrary.dll, which gives the upload-address server's base URL and its Digest
 * id and key, for Mono on Linux only (built into libCSPExtLibrary.so beside CspLauncher.exe).
 * No address is compiled in: the base comes from the setting CSP_UPLOAD_BASE_URL (this machine's
 * upload server), and the call and the server type pick the path under it, such as
 * <base>/errlog/dev or <base>/ciao/prd. The id and key come from CSP_UPLOAD_ID and CSP_UPLOAD_KEY.
 * Mono marshals the StringBuilder buffers as UTF-8 char* (the imports have no CharSet).
 */
#include <stdio.h>
#include <stdlib.h>

static const char *server_path(int serverType)
{
    static const char *paths[] = { "prd", "dev", "pretest" };
    return (serverType >= 0 && serverType < 3) ? paths[serverType] : "unknown";
}

static const char *setting(const char *name)
{
    const char *value = getenv(name);
    return value != NULL ? value : "";
}

void GetBaseUrl(char *str, int bufferSize, int serverType)
{
    snprintf(str, bufferSize, "%s/errlog/%s", setting("CSP_UPLOAD_BASE_URL"), server_path(serverType));
}

void GetBaseUrlForCIAO(char *str, int bufferSize, int serverType)
{
    snprintf(str, bufferSize, "%s/ciao/%s", setting("CSP_UPLOAD_BASE_URL"), server_path(serverType));
}

void GetId(char *str, int bufferSize, int serverType)
{
    snprintf(str, bufferSize, "%s", setting("CSP_UPLOAD_ID"));
}

void GetKey(char *str, int bufferSize, int serverType)
{
    snprintf(str, bufferSize, "%s", setting("CSP_UPLOAD_KEY"));
}
