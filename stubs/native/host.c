/*
 * Stand-in for the host program's native DLLs LBUTER32, SPWDBM32 and SPWTHD32, which can't be had
 * here; the same source builds each of them. The host's data is one text file named by the
 * environment variable LOGGDPR_HOST_DATA (stubs/host-data.txt is a sample): "key=value" lines for
 * the activation data and the contract codes, and a "row=" line for each audit record with
 * GalroraLog's fields split by '|'. WriteRec_GDPRStl marks the rows handed out as sent (flinvio 1)
 * and appends "sent=success|date|count|uuid".
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#pragma pack(push, 1)
typedef struct {
    char statorec, date[8], rowid[6], teamsystemid[100], localuser[12], client[15];
    unsigned int time;
    char functionProgram[80], action, operation, message[3807], applicazion[46], company[3], flinvio;
    unsigned short netprog;
    char c;
} GDPRLOG;
typedef struct { char prodotto[6], classe[2], rilascio[7], ragsoc[40], pariva[11], actkey[38]; } INFOACTKEY;
#pragma pack(pop)

#define MAXLINES 10000
static char *lines[MAXLINES];
static int nlines, handed[MAXLINES], nhanded, cursor;

static void unload(void)
{
    while (nlines > 0) free(lines[--nlines]);
}

static int load(void)
{
    char buf[8192];
    const char *path = getenv("LOGGDPR_HOST_DATA");
    FILE *f = path ? fopen(path, "r") : NULL;
    unload();
    if (!f) return -1;
    while (nlines < MAXLINES && fgets(buf, sizeof buf, f)) {
        buf[strcspn(buf, "\r\n")] = 0;
        lines[nlines++] = strdup(buf);
    }
    fclose(f);
    return 0;
}

static const char *value(const char *key)
{
    size_t n = strlen(key);
    for (int i = 0; i < nlines; i++)
        if (strncmp(lines[i], key, n) == 0 && lines[i][n] == '=') return lines[i] + n + 1;
    return "";
}

/* Copies field n (from 0) of a "row=" line into out, at most len - 1 characters. */
static const char *field(int i, int n, char *out, size_t len)
{
    const char *p = lines[i] + 4;
    for (; n > 0 && p; n--) { p = strchr(p, '|'); if (p) p++; }
    size_t l = p ? strcspn(p, "|") : 0;
    if (l >= len) l = len - 1;
    memcpy(out, p ? p : "", l);
    out[l] = 0;
    return out;
}

static int pending(int i)
{
    char flag[2];
    return strncmp(lines[i], "row=", 4) == 0 && strcmp(field(i, 12, flag, sizeof flag), "0") == 0;
}

static void pad(char *dst, size_t len, const char *src)
{
    size_t l = strlen(src);
    memset(dst, ' ', len);
    memcpy(dst, src, l < len ? l : len);
}

static void fill(GDPRLOG *rec, int i)
{
    char f[4096];
    memset(rec, 0, sizeof *rec);
    pad(rec->date, sizeof rec->date, field(i, 0, f, sizeof f));
    snprintf(f, sizeof f, "%06lu", strtoul(field(i, 1, f, sizeof f), NULL, 10));
    memcpy(rec->rowid, f, sizeof rec->rowid);
    pad(rec->teamsystemid, sizeof rec->teamsystemid, field(i, 2, f, sizeof f));
    pad(rec->localuser, sizeof rec->localuser, field(i, 3, f, sizeof f));
    pad(rec->client, sizeof rec->client, field(i, 4, f, sizeof f));
    rec->time = (unsigned int)strtoul(field(i, 5, f, sizeof f), NULL, 10);
    pad(rec->functionProgram, sizeof rec->functionProgram, field(i, 6, f, sizeof f));
    rec->action = field(i, 7, f, sizeof f)[0];
    rec->operation = field(i, 8, f, sizeof f)[0];
    pad(rec->message, sizeof rec->message, field(i, 9, f, sizeof f));
    pad(rec->applicazion, sizeof rec->applicazion, field(i, 10, f, sizeof f));
    pad(rec->company, sizeof rec->company, field(i, 11, f, sizeof f));
    rec->flinvio = '0';
}

/* Mode 1 opens the log and counts the pending rows, 3 reads the first of them, 2 hands them out
 * one a call, 4 closes. */
int GetLogRow(void *hWnd, int bCallVBInit, int iMode, GDPRLOG *rec)
{
    int count = 0;
    switch (iMode) {
    case 1:
        cursor = nhanded = 0;
        if (load() != 0) return 0;
        for (int i = 0; i < nlines; i++) count += pending(i);
        return count;
    case 3:
        for (int i = 0; i < nlines; i++)
            if (pending(i)) { fill(rec, i); return 1; }
        return 0;
    case 2:
        for (; cursor < nlines; cursor++)
            if (pending(cursor)) {
                fill(rec, cursor);
                handed[nhanded++] = cursor++;
                return 1;
            }
        return 0;
    case 4:
        unload();
        return 0;
    }
    return -1;
}

int GetContractInfo(void *hWnd, char *company, int lenCompany, char *installation, int lenInstallation,
                    char *environment, int lenEnvironment)
{
    snprintf(company, lenCompany, "%s", value("company"));
    snprintf(installation, lenInstallation, "%s", value("installation"));
    snprintf(environment, lenEnvironment, "%s", value("environment"));
    return 0;
}

int WriteRec_GDPRStl(void *hWnd, int bSuccess, const char *date, int counter, const char *uuid)
{
    const char *path = getenv("LOGGDPR_HOST_DATA");
    FILE *f = path ? fopen(path, "w") : NULL;
    if (!f) return -1;
    for (int i = 0; bSuccess && i < nhanded; i++)
        lines[handed[i]][strlen(lines[handed[i]]) - 1] = '1';
    for (int i = 0; i < nlines; i++) fprintf(f, "%s\n", lines[i]);
    fprintf(f, "sent=%d|%s|%d|%s\n", bSuccess, date ? date : "", counter, uuid ? uuid : "");
    fclose(f);
    return 0;
}

unsigned short SpGetLenRec(unsigned short file)
{
    return file == 107 ? sizeof(GDPRLOG) : 0;
}

void GetActkeyData(INFOACTKEY *key)
{
    load();
    pad(key->prodotto, sizeof key->prodotto, value("prodotto"));
    pad(key->classe, sizeof key->classe, value("classe"));
    pad(key->rilascio, sizeof key->rilascio, value("rilascio"));
    pad(key->ragsoc, sizeof key->ragsoc, value("ragsoc"));
    pad(key->pariva, sizeof key->pariva, value("pariva"));
    pad(key->actkey, sizeof key->actkey, "");
    unload();
}
