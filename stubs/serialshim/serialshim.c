/* Stands in for the modem-control lines of a real serial adapter: an LD_PRELOAD shim for Mono's
 * SerialPort on a pty (socat). Mono sets DTR/RTS through TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC, which a
 * pty rejects with ENOTTY; here those calls answer from a kept line state instead. Build: build.sh */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;

int ioctl(int fd, unsigned long req, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, req);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real) real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int rc = real(fd, req, arg);
    if (rc != -1 || errno != ENOTTY || !arg) return rc;
    int *bits = (int *)arg;
    switch (req) {
    case TIOCMGET: *bits = lines; return 0;
    case TIOCMSET: lines = *bits; return 0;
    case TIOCMBIS: lines |= *bits; return 0;
    case TIOCMBIC: lines &= ~*bits; return 0;
    default: return rc;
    }
}
