/* Stand-in for the modem lines of a serial port, preloaded into the host process
 * (LD_PRELOAD). Mono's SerialPort sets DTR and RTS when it opens a port; the display stand-in's
 * pseudo-terminal has no modem lines, so those ioctls fail with ENOTTY. Here setting lines
 * succeeds and reading them reports none; every other ioctl goes through to libc. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*next)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    int rc, saved;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!next)
        next = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    saved = errno;
    rc = next(fd, request, arg);
    if (rc == 0 || errno != ENOTTY)
        return rc;
    switch (request) {
    case TIOCMGET:
        *(int *)arg = 0;
        /* fall through */
    case TIOCMBIS:
    case TIOCMBIC:
    case TIOCMSET:
        errno = saved;
        return 0;
    }
    return rc;
}
