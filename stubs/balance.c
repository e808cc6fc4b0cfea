/*
 * Stand-in for the balance (a device, not rebuilt): only what lets the program's code run.
 * Reads commands on stdin and answers on stdout; socat puts it behind a pseudo-terminal:
 *   socat PTY,link=PATH,raw,echo=0 EXEC:stubs/balance   and COM1=PATH for the program.
 * Options: -d CR|LF|CRLF (delimiter), -s serial, -f firmware, -u logged-in user.
 * Commands: SN, VER, UID, RU=nn, WU=nnll<22 hex><2 hex sum>; anything else is answered NG.
 * Its memory starts from a pattern drawn from the serial number and lives as long as the process.
 */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

static uint8_t mem[91][11][11]; /* users 1-90 and 99 (slot 90), 11 lines of 11 bytes */
static const char *delim = "\r";
static const char *serial = "A123456789";
static const char *firmware = "LD1.42CG";
static const char *user = "99";

static void reply(const char *text)
{
    char out[64];
    int n = snprintf(out, sizeof out, "%s%s", text, delim);
    if (write(1, out, (size_t)n) < 0)
        exit(1);
}

/* line 11: 7 zero bytes, then the low 32 bits of the sum of the first 28 big-endian words */
static void seal(uint8_t user[11][11])
{
    uint8_t *flat = &user[0][0];
    uint32_t sum = 0;
    memset(user[10], 0, 11);
    for (int w = 0; w < 28; w++)
        sum += (uint32_t)flat[w * 4] << 24 | (uint32_t)flat[w * 4 + 1] << 16 | (uint32_t)flat[w * 4 + 2] << 8 | flat[w * 4 + 3];
    for (int i = 0; i < 4; i++)
        user[10][7 + i] = (uint8_t)(sum >> (24 - 8 * i));
}

/* slot of a two-digit user number, or -1 */
static int slot(const char *nn)
{
    if (nn[0] < '0' || nn[0] > '9' || nn[1] < '0' || nn[1] > '9')
        return -1;
    int n = (nn[0] - '0') * 10 + nn[1] - '0';
    return n == 99 ? 90 : n >= 1 && n <= 90 ? n - 1 : -1;
}

/* two hex characters as a byte, or -1 */
static int hexByte(const char *s)
{
    char two[3] = { s[0], s[1], '\0' };
    return isxdigit((unsigned char)s[0]) && isxdigit((unsigned char)s[1]) ? (int)strtol(two, NULL, 16) : -1;
}

static void command(const char *cmd)
{
    char text[64];
    int admin = strcmp(user, "99") == 0;
    if (strcmp(cmd, "SN") == 0) {
        snprintf(text, sizeof text, "SN %s", serial);
        reply(text);
    } else if (strcmp(cmd, "VER") == 0) {
        snprintf(text, sizeof text, "VER %s", firmware);
        reply(text);
    } else if (strcmp(cmd, "UID") == 0) {
        snprintf(text, sizeof text, "ID %s", user);
        reply(text);
    } else if (admin && strncmp(cmd, "RU=", 3) == 0 && strlen(cmd) == 5 && slot(cmd + 3) >= 0) {
        int u = slot(cmd + 3);
        for (int l = 0; l < 11; l++) {
            for (int b = 0; b < 11; b++)
                sprintf(text + 2 * b, "%02X", mem[u][l][b]);
            reply(text);
        }
    } else if (admin && strncmp(cmd, "WU=", 3) == 0 && strlen(cmd) == 31 && slot(cmd + 3) >= 0 && isdigit(cmd[5]) && isdigit(cmd[6])) {
        int u = slot(cmd + 3), l = (cmd[5] - '0') * 10 + cmd[6] - '0', ok = l >= 1 && l <= 11;
        unsigned sum = 0;
        uint8_t data[11];
        for (int i = 3; i < 29; i++)
            sum += (unsigned char)cmd[i];
        for (int b = 0; b < 11; b++) {
            int v = hexByte(cmd + 7 + 2 * b);
            ok = ok && v >= 0;
            data[b] = (uint8_t)v;
        }
        if (!ok || hexByte(cmd + 29) != (int)(sum & 0xFF)) {
            reply("NG");
            return;
        }
        if (l <= 10) { /* line 11 stays as the balance makes it */
            memcpy(mem[u][l - 1], data, 11);
            seal(mem[u]);
        }
        reply("OK");
    } else {
        reply("NG");
    }
}

int main(int argc, char **argv)
{
    int opt;
    while ((opt = getopt(argc, argv, "d:s:f:u:")) != -1) {
        switch (opt) {
        case 'd': delim = strcmp(optarg, "LF") == 0 ? "\n" : strcmp(optarg, "CRLF") == 0 ? "\r\n" : "\r"; break;
        case 's': serial = optarg; break;
        case 'f': firmware = optarg; break;
        case 'u': user = optarg; break;
        default:
            fprintf(stderr, "usage: %s [-d CR|LF|CRLF] [-s serial] [-f firmware] [-u user]\n", argv[0]);
            return 2;
        }
    }
    /* a pattern drawn from the serial number; byte 0 and 1 hold the user and the line, so all differ */
    uint32_t seed = 2166136261u;
    for (const char *c = serial; *c; c++)
        seed = (seed ^ (unsigned char)*c) * 16777619u;
    for (int u = 0; u < 91; u++) {
        for (int l = 0; l < 10; l++) {
            mem[u][l][0] = (uint8_t)(u + 1);
            mem[u][l][1] = (uint8_t)(l + 1);
            for (int b = 2; b < 11; b++) {
                seed ^= seed << 13, seed ^= seed >> 17, seed ^= seed << 5;
                mem[u][l][b] = (uint8_t)seed;
            }
        }
        seal(mem[u]);
    }

    char cmd[128];
    size_t len = 0, dlen = strlen(delim);
    int c;
    while ((c = getchar()) != EOF) {
        if (len < sizeof cmd - 1)
            cmd[len++] = (char)c;
        cmd[len] = '\0';
        if (len >= dlen && strcmp(cmd + len - dlen, delim) == 0) {
            cmd[len - dlen] = '\0';
            command(cmd);
            len = 0;
        }
    }
    return 0;
}
