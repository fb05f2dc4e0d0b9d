/*
 * Stand-in for IJPLMCOM.dll, the upload client of the survey log server, for Mono on Linux only
 * (built into libIJPLMCOM.so beside CspLauncher.exe). The address that Transfer passes names a
 * local folder, as a path or a file:// URL, and each sent file is copied into it.
 * Strings arrive as UTF-16 (CharSet.Unicode); the calls are cdecl.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

struct log_server {
    char folder[4096];
};

/* UTF-16 to UTF-8, cut to fit size bytes. */
static void to_utf8(const uint16_t *in, char *out, size_t size)
{
    size_t n = 0;
    while (in != NULL && *in != 0 && n + 4 < size) {
        uint32_t c = *in++;
        if (c >= 0xD800 && c < 0xDC00 && *in >= 0xDC00 && *in < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*in++ - 0xDC00);
        if (c < 0x80) {
            out[n++] = (char)c;
        } else if (c < 0x800) {
            out[n++] = (char)(0xC0 | (c >> 6));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[n++] = (char)(0xE0 | (c >> 12));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[n++] = (char)(0xF0 | (c >> 18));
            out[n++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = 0;
}

void *OpenLogServer(const uint16_t *url, const uint16_t *name, const uint16_t *pass, uint32_t *version)
{
    struct log_server *server = calloc(1, sizeof *server);
    char address[4096];
    to_utf8(url, address, sizeof address);
    const char *folder = strncmp(address, "file://", 7) == 0 ? address + 7 : address;
    snprintf(server->folder, sizeof server->folder, "%s", folder);
    if (version != NULL)
        *version = 1;
    return server;
}

int SendLogServer(struct log_server *server, const uint16_t *fileName, uint32_t n)
{
    char source[4096], target[8192];
    to_utf8(fileName, source, sizeof source);
    const char *base = strrchr(source, '/');
    snprintf(target, sizeof target, "%s/%s", server->folder, base != NULL ? base + 1 : source);

    FILE *in = fopen(source, "rb");
    if (in == NULL)
        return 0;
    FILE *out = fopen(target, "wb");
    if (out == NULL) {
        fclose(in);
        return 0;
    }
    char buffer[8192];
    size_t read;
    int ok = 1;
    while ((read = fread(buffer, 1, sizeof buffer, in)) > 0)
        ok &= fwrite(buffer, 1, read, out) == read;
    fclose(in);
    return (fclose(out) == 0) && ok;
}

int CloseLogServer(struct log_server *server)
{
    free(server);
    return 1;
}
