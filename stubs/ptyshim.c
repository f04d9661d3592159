/* Stand-in shim (LD_PRELOAD): Mono's SerialPort.Open sets DTR/RTS with modem-control ioctls that a
   pseudo terminal refuses with ENOTTY. This library answers TIOCMGET, TIOCMSET, TIOCMBIS and
   TIOCMBIC with success where the real call fails with ENOTTY; every other call goes through. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    void *arg;
    int rc;
    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl) real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    rc = real_ioctl(fd, request, arg);
    if (rc == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && arg) *(int *)arg = 0;
        errno = 0;
        rc = 0;
    }
    return rc;
}
