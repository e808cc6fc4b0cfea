/*
 * Stand-in for the vendor's AP_RS232C.dll, built as libAP_RS232C.so for Mono.
 * Only the functions that BalanceCommunication calls, doing real serial I/O with termios.
 * Port n opens the path in the environment variable COM<n> when it is set, else /dev/ttyS<n-1>.
 * On Windows the vendor's DLL takes its place.
 */
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

/* the DCB struct of BalanceCommunication.cs, 28 bytes */
typedef struct {
    uint32_t DCBlength, BaudRate, Flags;
    uint16_t wReserved, XonLim, XoffLim;
    uint8_t ByteSize, Parity, StopBits;
    char XonChar, XoffChar, ErrorChar, EofChar, EvtChar;
    uint16_t wReserved1;
} DCB;

#define F_OUTXCTSFLOW (1u << 2)
#define F_OUTX (1u << 8)
#define F_INX (1u << 9)
#define MAX_PORTS 64

typedef struct {
    int id; /* 0: free; ids are never reused, so a stale handle finds nothing */
    int port, fd;
    DCB dcb;
    char term[8];
    size_t termLen, held;
    char buf[4096];
} Port;

static Port ports[MAX_PORTS];
static int nextId = 1;

static Port *find(long long id)
{
    for (int i = 0; id > 0 && i < MAX_PORTS; i++)
        if (ports[i].id == id)
            return &ports[i];
    return NULL;
}

int RS232C_Create(void)
{
    for (int i = 0; i < MAX_PORTS; i++) {
        if (ports[i].id == 0) {
            Port *p = &ports[i];
            memset(p, 0, sizeof *p);
            p->id = nextId++;
            p->fd = -1;
            p->port = 1;
            p->dcb.DCBlength = sizeof(DCB);
            p->dcb.BaudRate = 9600;
            p->dcb.Flags = 1; /* fBinary */
            p->dcb.ByteSize = 8;
            p->term[0] = '\r';
            p->termLen = 1;
            return p->id;
        }
    }
    return 0;
}

int RS232C_StopComm(int id)
{
    Port *p = find(id);
    if (p == NULL)
        return 0;
    if (p->fd >= 0)
        close(p->fd);
    p->fd = -1;
    p->held = 0;
    return 1;
}

int RS232C_Delete(long long id)
{
    Port *p = find(id);
    if (p == NULL)
        return 0;
    RS232C_StopComm(p->id);
    p->id = 0;
    return 1;
}

int RS232C_SetCommPort(int id, int port)
{
    Port *p = find(id);
    if (p == NULL)
        return 0;
    p->port = port;
    return 1;
}

unsigned RS232C_GetDCB(int id, void *dcb)
{
    Port *p = find(id);
    if (p == NULL)
        return 0;
    memcpy(dcb, &p->dcb, sizeof(DCB));
    return 1;
}

unsigned RS232C_SetDCB(int id, const void *dcb)
{
    Port *p = find(id);
    if (p == NULL)
        return 0;
    memcpy(&p->dcb, dcb, sizeof(DCB));
    return 1;
}

int RS232C_SetTerminate(int id, const char *term, unsigned len)
{
    Port *p = find(id);
    if (p == NULL || len == 0 || len > sizeof p->term)
        return 0;
    memcpy(p->term, term, len);
    p->termLen = len;
    return 1;
}

static speed_t speed(uint32_t baud)
{
    switch (baud) {
    case 1200: return B1200;
    case 2400: return B2400;
    case 4800: return B4800;
    case 19200: return B19200;
    case 38400: return B38400;
    default: return B9600;
    }
}

int RS232C_StartComm(int id)
{
    Port *p = find(id);
    if (p == NULL)
        return 0;
    char name[16], path[64];
    snprintf(name, sizeof name, "COM%d", p->port);
    const char *env = getenv(name);
    if (env != NULL && *env != '\0')
        snprintf(path, sizeof path, "%s", env);
    else
        snprintf(path, sizeof path, "/dev/ttyS%d", p->port - 1);

    RS232C_StopComm(id);
    int fd = open(path, O_RDWR | O_NOCTTY);
    if (fd < 0)
        return 0;
    struct termios t;
    if (tcgetattr(fd, &t) != 0) {
        close(fd);
        return 0;
    }
    cfmakeraw(&t);
    cfsetispeed(&t, speed(p->dcb.BaudRate));
    cfsetospeed(&t, speed(p->dcb.BaudRate));
    t.c_cflag &= ~(CSIZE | PARENB | PARODD | CMSPAR | CSTOPB | CRTSCTS);
    t.c_cflag |= (p->dcb.ByteSize == 7 ? CS7 : CS8) | CLOCAL | CREAD;
    switch (p->dcb.Parity) { /* 0-4 = none, odd, even, mark, space */
    case 1: t.c_cflag |= PARENB | PARODD; break;
    case 2: t.c_cflag |= PARENB; break;
    case 3: t.c_cflag |= PARENB | PARODD | CMSPAR; break;
    case 4: t.c_cflag |= PARENB | CMSPAR; break;
    }
    if (p->dcb.StopBits == 2) /* 0, 1, 2 = 1, 1.5, 2; termios has no 1.5 */
        t.c_cflag |= CSTOPB;
    if (p->dcb.Flags & F_OUTXCTSFLOW)
        t.c_cflag |= CRTSCTS;
    t.c_iflag &= ~(IXON | IXOFF);
    if (p->dcb.Flags & F_OUTX)
        t.c_iflag |= IXON;
    if (p->dcb.Flags & F_INX)
        t.c_iflag |= IXOFF;
    t.c_cc[VMIN] = 1;
    t.c_cc[VTIME] = 0;
    if (tcsetattr(fd, TCSANOW, &t) != 0) {
        close(fd);
        return 0;
    }
    p->fd = fd;
    p->held = 0;
    return 1;
}

int RS232C_SendMess(int id, const char *buf, unsigned size)
{
    Port *p = find(id);
    if (p == NULL || p->fd < 0)
        return 0;
    for (unsigned done = 0; done < size;) {
        ssize_t n = write(p->fd, buf + done, size - done);
        if (n < 0) {
            if (errno == EINTR)
                continue;
            return 0;
        }
        done += (unsigned)n;
    }
    return 1;
}

static long long nowMs(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000LL + ts.tv_nsec / 1000000;
}

int RS232C_RecvMess(int id, char *buf, unsigned size, uint32_t *actualSize, unsigned timeoutMs)
{
    Port *p = find(id);
    if (p == NULL || p->fd < 0 || size == 0)
        return 0;
    long long end = nowMs() + timeoutMs;
    for (;;) {
        /* a whole message with its terminator among the held bytes */
        for (size_t i = 0; i + p->termLen <= p->held; i++) {
            if (memcmp(p->buf + i, p->term, p->termLen) == 0) {
                size_t len = i + p->termLen;
                size_t copy = len < size - 1 ? len : size - 1;
                memcpy(buf, p->buf, copy);
                buf[copy] = '\0';
                if (actualSize != NULL)
                    *actualSize = (uint32_t)copy;
                memmove(p->buf, p->buf + len, p->held - len);
                p->held -= len;
                return 1;
            }
        }
        if (p->held == sizeof p->buf) /* no terminator in a full buffer: drop it */
            p->held = 0;
        long long left = end - nowMs();
        if (left <= 0)
            return 0;
        struct pollfd pfd = { p->fd, POLLIN, 0 };
        int r = poll(&pfd, 1, (int)left);
        if (r < 0 && errno == EINTR)
            continue;
        if (r <= 0)
            return 0;
        ssize_t n = read(p->fd, p->buf + p->held, sizeof p->buf - p->held);
        if (n < 0 && errno == EINTR)
            continue;
        if (n <= 0)
            return 0;
        p->held += (size_t)n;
    }
}

unsigned RS232C_PurgeSend(int id)
{
    Port *p = find(id);
    if (p == NULL)
        return 0;
    if (p->fd >= 0)
        tcflush(p->fd, TCOFLUSH);
    return 1;
}

int RS232C_PurgeRecv(int id)
{
    Port *p = find(id);
    if (p == NULL)
        return 0;
    if (p->fd >= 0)
        tcflush(p->fd, TCIFLUSH);
    p->held = 0;
    return 1;
}
