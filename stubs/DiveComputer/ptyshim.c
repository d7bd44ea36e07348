/* Stand-in delle linee del modem dell'interfaccia USB-IrDA: da caricare con LD_PRELOAD nel programma. Un
   pseudo-terminale rifiuta TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC (ENOTTY) e UnitySerialPort.ResetDtr muove il DTR:
   su un terminale che li rifiuta questi quattro riescono su una parola finta; ogni altro ioctl va a quello vero. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int linee = TIOCM_CTS | TIOCM_DSR | TIOCM_CD;

int ioctl(int fd, unsigned long richiesta, ...)
{
    static int (*vero)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, richiesta);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!vero)
        vero = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int r = vero(fd, richiesta, arg);
    int errore = errno;
    if (r != -1 || errore != ENOTTY || !isatty(fd))
        return r;
    int *v = arg;
    switch (richiesta) {
    case TIOCMGET: *v = linee; return 0;
    case TIOCMSET: linee = *v; return 0;
    case TIOCMBIS: linee |= *v; return 0;
    case TIOCMBIC: linee &= ~*v; return 0;
    }
    errno = errore;
    return r;
}
