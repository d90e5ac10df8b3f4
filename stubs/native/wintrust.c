/*
 * Stand-in for Windows' wintrust WinVerifyTrust, as DigitalSign calls it (a file, no UI). It hands
 * the file to Debian's osslsigncode, which checks the Authenticode digest against the file's content
 * and the signer's chain. The trusted roots are the file named by SSL_CERT_FILE, where that is set,
 * else osslsigncode's own default (the system's CA bundle). 0 means trusted.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <fcntl.h>
#include <unistd.h>
#include <sys/wait.h>

#define TRUST_E_FAIL 0x800B010B

typedef struct { uint32_t cbStruct; const uint16_t *pcwszFilePath; void *hFile, *pgKnownSubject; } WINTRUST_FILE_INFO;
typedef struct { uint32_t cbStruct; void *pPolicyCallbackData, *pSIPClientData; uint32_t dwUIChoice, fdwRevocationChecks, dwUnionChoice; WINTRUST_FILE_INFO *pFile; } WINTRUST_DATA;

int WinVerifyTrust(void *hwnd, void *pgActionID, WINTRUST_DATA *data)
{
    char path[4096];
    size_t n = 0;
    const uint16_t *w;
    const char *ca = getenv("SSL_CERT_FILE");
    int status;
    pid_t pid;

    /* UTF-16 to UTF-8, for the characters of the Basic Multilingual Plane */
    for (w = data->pFile->pcwszFilePath; *w && n + 4 < sizeof path; w++) {
        if (*w < 0x80) path[n++] = (char)*w;
        else if (*w < 0x800) { path[n++] = (char)(0xC0 | *w >> 6); path[n++] = (char)(0x80 | (*w & 0x3F)); }
        else { path[n++] = (char)(0xE0 | *w >> 12); path[n++] = (char)(0x80 | (*w >> 6 & 0x3F)); path[n++] = (char)(0x80 | (*w & 0x3F)); }
    }
    path[n] = 0;

    pid = fork();
    if (pid == 0) {
        int null = open("/dev/null", O_WRONLY);
        dup2(null, 1);
        dup2(null, 2);
        if (ca && *ca) execlp("osslsigncode", "osslsigncode", "verify", "-CAfile", ca, "-in", path, (char *)0);
        else execlp("osslsigncode", "osslsigncode", "verify", "-in", path, (char *)0);
        _exit(127);
    }
    if (pid < 0 || waitpid(pid, &status, 0) < 0) return (int)TRUST_E_FAIL;
    return WIFEXITED(status) && WEXITSTATUS(status) == 0 ? 0 : (int)TRUST_E_FAIL;
}
