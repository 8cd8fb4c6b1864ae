// Stand-in for the MovablePython Hotkey class (a global hotkey for Windows Forms): the members
// TrowlLoad and TrowlSettings call. Here it is a global hotkey on X11 through libX11: the key
// combination is grabbed on the root window over a display connection of its own (DISPLAY), and a
// background thread that owns that connection raises Pressed on the registering control's UI thread.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace MovablePython
{
    public class Hotkey
    {
        private const uint ShiftMask = 1, LockMask = 2, ControlMask = 4, Mod1Mask = 8, Mod2Mask = 16;
        private const int KeyPress = 2, GrabModeAsync = 1;
        // A grab matches the exact modifier state, so it is also made with CapsLock and NumLock on.
        private static readonly uint[] LockVariants = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask };

        // Xlib's error handler is one for the whole process; while a grab is tried, errors of the
        // trying display are recorded and those of other displays are passed to the former handler.
        private static readonly object trapLock = new object();
        private static readonly XErrorHandler trapHandler = TrapError;
        private static IntPtr trapDisplay, previousHandler;
        private static bool trapFailed;

        private Thread listener;
        private volatile bool stopping;
        private bool grabbed;

        public bool Control { get; set; }
        public bool Alt { get; set; }
        public bool Shift { get; set; }
        public Keys KeyCode { get; set; }
        public bool Registered { get; private set; }

        public event HandledEventHandler Pressed;

        // Tries the grab on a connection of its own and releases it.
        public bool GetCanRegister(Control windowControl)
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            if (display == IntPtr.Zero)
                return false;
            try
            {
                int keycode = KeycodeFor(display);
                if (keycode == 0 || !Grab(display, keycode))
                    return false;
                Ungrab(display, keycode);
                return true;
            }
            finally
            {
                XCloseDisplay(display);
            }
        }

        public void Register(Control windowControl)
        {
            if (Registered)
                throw new InvalidOperationException("The hotkey is already registered.");
            using (ManualResetEvent started = new ManualResetEvent(false))
            {
                stopping = false;
                listener = new Thread(() => Listen(windowControl, started));
                listener.IsBackground = true;
                listener.Start();
                started.WaitOne();
            }
            if (!grabbed)
            {
                listener.Join();
                listener = null;
                throw new InvalidOperationException("The key combination could not be grabbed.");
            }
            Registered = true;
        }

        public void Unregister()
        {
            if (!Registered)
                throw new InvalidOperationException("The hotkey is not registered.");
            stopping = true;
            listener.Join();
            listener = null;
            Registered = false;
        }

        // Runs on the listener thread, which alone uses its display connection: grabs, then waits
        // for key presses until Unregister, then releases the grab.
        private void Listen(Control control, ManualResetEvent started)
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            int keycode = display == IntPtr.Zero ? 0 : KeycodeFor(display);
            grabbed = keycode != 0 && Grab(display, keycode);
            started.Set();

            if (grabbed)
            {
                PollFd poll = new PollFd { fd = XConnectionNumber(display), events = 1 /* POLLIN */ };
                while (!stopping)
                {
                    if (XPending(display) == 0)
                    {
                        Poll(ref poll, 1, 200);
                        continue;
                    }
                    XEvent e;
                    XNextEvent(display, out e);
                    if (e.type == KeyPress)
                        control.BeginInvoke(new MethodInvoker(OnPressed));
                }
                Ungrab(display, keycode);
            }
            if (display != IntPtr.Zero)
                XCloseDisplay(display);
        }

        private void OnPressed()
        {
            HandledEventHandler handler = Pressed;
            if (handler != null)
                handler(this, new HandledEventArgs(false));
        }

        private uint Modifiers
        {
            get { return (Shift ? ShiftMask : 0) | (Control ? ControlMask : 0) | (Alt ? Mod1Mask : 0); }
        }

        // Grabs the combination in every lock variant; if the server refuses any of them (BadAccess:
        // another client holds it), the variants that were granted are released again.
        private bool Grab(IntPtr display, int keycode)
        {
            IntPtr root = XDefaultRootWindow(display);
            bool failed;
            lock (trapLock)
            {
                trapDisplay = display;
                trapFailed = false;
                previousHandler = XSetErrorHandler(trapHandler);
                foreach (uint variant in LockVariants)
                    XGrabKey(display, keycode, Modifiers | variant, root, false, GrabModeAsync, GrabModeAsync);
                XSync(display, false);
                XSetErrorHandler(previousHandler);
                trapDisplay = IntPtr.Zero;
                failed = trapFailed;
            }
            if (failed)
                Ungrab(display, keycode);
            return !failed;
        }

        private void Ungrab(IntPtr display, int keycode)
        {
            IntPtr root = XDefaultRootWindow(display);
            foreach (uint variant in LockVariants)
                XUngrabKey(display, keycode, Modifiers | variant, root);
            XSync(display, false);
        }

        private static int TrapError(IntPtr display, IntPtr errorEvent)
        {
            if (display == trapDisplay)
            {
                trapFailed = true;
                return 0;
            }
            if (previousHandler == IntPtr.Zero)
                return 0;
            return Marshal.GetDelegateForFunctionPointer<XErrorHandler>(previousHandler)(display, errorEvent);
        }

        private int KeycodeFor(IntPtr display)
        {
            uint keysym = KeysymFor(KeyCode);
            return keysym == 0 ? 0 : XKeysymToKeycode(display, new IntPtr(keysym));
        }

        // X keysyms of the keys a hotkey can have as its trigger; 0 for the others.
        private static uint KeysymFor(Keys key)
        {
            if (key >= Keys.A && key <= Keys.Z)
                return 'a' + (uint)(key - Keys.A);
            if (key >= Keys.D0 && key <= Keys.D9)
                return '0' + (uint)(key - Keys.D0);
            if (key >= Keys.F1 && key <= Keys.F12)
                return 0xFFBE + (uint)(key - Keys.F1);
            if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
                return 0xFFB0 + (uint)(key - Keys.NumPad0);
            switch (key)
            {
                case Keys.Space: return ' ';
                case Keys.Enter: return 0xFF0D;
                case Keys.Tab: return 0xFF09;
                case Keys.Escape: return 0xFF1B;
                case Keys.Insert: return 0xFF63;
                case Keys.Delete: return 0xFFFF;
                case Keys.Home: return 0xFF50;
                case Keys.End: return 0xFF57;
                case Keys.PageUp: return 0xFF55;
                case Keys.PageDown: return 0xFF56;
                case Keys.Left: return 0xFF51;
                case Keys.Up: return 0xFF52;
                case Keys.Right: return 0xFF53;
                case Keys.Down: return 0xFF54;
                case Keys.OemSemicolon: return ';';
                case Keys.Oemplus: return '=';
                case Keys.Oemcomma: return ',';
                case Keys.OemMinus: return '-';
                case Keys.OemPeriod: return '.';
                case Keys.OemQuestion: return '/';
                case Keys.Oemtilde: return '`';
                case Keys.OemOpenBrackets: return '[';
                case Keys.OemPipe: return '\\';
                case Keys.OemCloseBrackets: return ']';
                case Keys.OemQuotes: return '\'';
                default: return 0;
            }
        }

        private delegate int XErrorHandler(IntPtr display, IntPtr errorEvent);

        // Only the event type is read; the XEvent union is 24 longs.
        [StructLayout(LayoutKind.Sequential, Size = 192)]
        private struct XEvent
        {
            public int type;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(IntPtr displayName);
        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display);
        [DllImport("libX11.so.6")]
        private static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")]
        private static extern int XConnectionNumber(IntPtr display);
        [DllImport("libX11.so.6")]
        private static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
        [DllImport("libX11.so.6")]
        private static extern int XGrabKey(IntPtr display, int keycode, uint modifiers, IntPtr grabWindow,
            bool ownerEvents, int pointerMode, int keyboardMode);
        [DllImport("libX11.so.6")]
        private static extern int XUngrabKey(IntPtr display, int keycode, uint modifiers, IntPtr grabWindow);
        [DllImport("libX11.so.6")]
        private static extern int XSync(IntPtr display, bool discard);
        [DllImport("libX11.so.6")]
        private static extern int XPending(IntPtr display);
        [DllImport("libX11.so.6")]
        private static extern int XNextEvent(IntPtr display, out XEvent e);
        [DllImport("libX11.so.6")]
        private static extern IntPtr XSetErrorHandler(XErrorHandler handler);
        [DllImport("libX11.so.6")]
        private static extern IntPtr XSetErrorHandler(IntPtr handler);
        [DllImport("libc", EntryPoint = "poll")]
        private static extern int Poll(ref PollFd fds, uint count, int timeout);
    }
}
