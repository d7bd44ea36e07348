// Stand-in del computer subacqueo Evbetro e della sua interfaccia USB-IrDA: apre uno pseudo-terminale, ne collega
// il lato slave a /dev/cu.usbserial-evbetro (dove UnitySerialPort cerca l'interfaccia) e sul lato master fa la
// parte del dispositivo descritto dal file JSON dato. Uso: DiveComputer <device.json>
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace DiveComputer
{
    static class Program
    {
        const string Collegamento = "/dev/cu.usbserial-evbetro";
        const int O_RDWR = 2, O_NOCTTY = 0x100, POLLIN = 1;

        [StructLayout(LayoutKind.Sequential)]
        struct PollFd { public int Fd; public short Events, Revents; }

        [DllImport("libc.so.6")] static extern int posix_openpt(int flags);
        [DllImport("libc.so.6")] static extern int grantpt(int fd);
        [DllImport("libc.so.6")] static extern int unlockpt(int fd);
        [DllImport("libc.so.6")] static extern IntPtr ptsname(int fd);
        [DllImport("libc.so.6")] static extern int open(string path, int flags);
        [DllImport("libc.so.6")] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc.so.6")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc.so.6")] static extern int tcsetattr(int fd, int azione, byte[] termios);
        [DllImport("libc.so.6")] static extern int poll(ref PollFd fds, ulong n, int timeoutMs);
        [DllImport("libc.so.6")] static extern nint read(int fd, byte[] buf, nint n);
        [DllImport("libc.so.6")] static extern nint write(int fd, byte[] buf, nint n);

        static string pts;
        static PosixSignalRegistration[] segnali;

        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("uso: DiveComputer <device.json>");
                return 2;
            }
            var d = JsonConvert.DeserializeObject<Dispositivo>(File.ReadAllText(args[0]));
            d.Prepara();

            int master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
                throw new IOException("pseudo-terminale non disponibile");
            pts = Marshal.PtrToStringAnsi(ptsname(master));
            // Lo slave resta aperto anche qui: il master non vede la chiusura del PC e la modalità raw resta
            int slave = open(pts, O_RDWR | O_NOCTTY);
            var termios = new byte[256];
            tcgetattr(slave, termios);
            cfmakeraw(termios);
            tcsetattr(slave, 0, termios);

            File.Delete(Collegamento);
            File.CreateSymbolicLink(Collegamento, pts);
            segnali = new[] { PosixSignal.SIGTERM, PosixSignal.SIGINT }.Select(s => PosixSignalRegistration.Create(s, c => Togli())).ToArray();
            Console.Error.WriteLine("DiveComputer: {0} -> {1}, S/N {2} modello {3} firmware {4} (API V{5}), {6} immersioni",
                Collegamento, pts, d.SerialNumber, d.Model, d.Firmware, d.Api, d.Log.Count);

            var protocollo = new Protocollo(d, b =>
            {
                for (int n = 0; n < b.Length; )
                    n += (int)write(master, b[n..], b.Length - n);
            });
            var pfd = new PollFd { Fd = master, Events = POLLIN };
            var buf = new byte[4096];
            try
            {
                while (true)
                {
                    if (poll(ref pfd, 1, 100) > 0 && (pfd.Revents & POLLIN) != 0)
                        for (int i = 0, n = (int)read(master, buf, buf.Length); i < n; i++)
                            protocollo.Byte(buf[i]);
                    protocollo.Tempo();
                }
            }
            finally
            {
                Togli();
            }
        }

        /// <summary>
        /// Toglie il collegamento se è ancora il nostro
        /// </summary>
        static void Togli()
        {
            if (new FileInfo(Collegamento).LinkTarget == pts)
                File.Delete(Collegamento);
        }
    }
}
