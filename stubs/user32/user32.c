/*
 * user32.c - a stand-in for the Windows user32.dll when TSS runs under
 * Mono on Linux/X11.
 *
 * Mono maps [DllImport("user32.dll")] to this library through
 *   <dllmap dll="user32.dll" target="libuser32.so" os="!windows"/>
 * in TSS.exe.config. It provides only the three calls TSS makes:
 *
 *   RegisterWindowMessage  - turns a name into a message id in 0xC000..0xFFFF
 *                            that is the same in every process on the same
 *                            X display: 0xC000 + the X atom of the upper-cased
 *                            name (so names compare case-insensitively, as on
 *                            Windows).
 *   PostMessage            - delivers a message to a Mono WinForms window by
 *                            sending it an X11 ClientMessage of type
 *                            "_SWF_PostMessageAtom", format 32,
 *                            data.l = {window, msg, wParam, lParam}; Mono's
 *                            X11 driver hands that to the window's WndProc.
 *                            HWND_BROADCAST (0xFFFF) sends it to the children
 *                            of every top-level window (a form's Handle is the
 *                            client window, a child of its top-level window).
 *   SetForegroundWindow    - raises the top-level window holding hwnd.
 *
 * Format-32 ClientMessage data carries 32 bits per field, so wParam and
 * lParam arrive truncated to 32 bits (sign-extended by Xlib on 64-bit).
 *
 * Build: gcc -shared -fPIC -O2 -o libuser32.so stubs/user32/user32.c -lX11
 */

#include <X11/Xlib.h>
#include <ctype.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define HWND_BROADCAST ((void *)0xFFFF)

static Display *display;   /* one connection, opened on first use */
static int x_error_seen;   /* set by ignore_x_error */

static Display *get_display(void)
{
    if (display == NULL)
        display = XOpenDisplay(NULL);
    return display;
}

/* A window can vanish between finding it and sending to it; Xlib's default
   handler would then exit the process, so errors are noted and ignored
   while this library talks to the server. */
static int ignore_x_error(Display *d, XErrorEvent *e)
{
    (void)d;
    (void)e;
    x_error_seen = 1;
    return 0;
}

static XErrorHandler begin_ignoring_errors(void)
{
    x_error_seen = 0;
    return XSetErrorHandler(ignore_x_error);
}

/* Waits for the server to process our requests, then puts back the old
   handler. Returns nonzero if an error was seen. */
static int end_ignoring_errors(Display *d, XErrorHandler old_handler)
{
    XSync(d, False);
    XSetErrorHandler(old_handler);
    return x_error_seen;
}

unsigned int RegisterWindowMessage(const char *name)
{
    Display *d = get_display();
    char *canonical;
    size_t i, len;
    Atom atom;

    if (d == NULL || name == NULL || name[0] == '\0')
        return 0;

    len = strlen(name);
    canonical = malloc(len + 1);
    if (canonical == NULL)
        return 0;
    for (i = 0; i < len; i++)
        canonical[i] = (char)toupper((unsigned char)name[i]);
    canonical[len] = '\0';

    atom = XInternAtom(d, canonical, False);
    free(canonical);

    if (atom == None || atom > 0xFFFF - 0xC000)
        return 0;
    return 0xC000 + (unsigned int)atom;
}

static void send_post_message(Display *d, Atom type, Window w,
                              unsigned int msg, void *wParam, void *lParam)
{
    XEvent ev;

    memset(&ev, 0, sizeof ev);
    ev.xclient.type = ClientMessage;
    ev.xclient.display = d;
    ev.xclient.window = w;
    ev.xclient.message_type = type;
    ev.xclient.format = 32;
    ev.xclient.data.l[0] = (long)w;
    ev.xclient.data.l[1] = (long)msg;
    ev.xclient.data.l[2] = (long)(intptr_t)wParam;
    ev.xclient.data.l[3] = (long)(intptr_t)lParam;
    /* Event mask 0: the event goes to the client that created the window. */
    XSendEvent(d, w, False, NoEventMask, &ev);
}

int PostMessage(void *hwnd, unsigned int msg, void *wParam, void *lParam)
{
    Display *d = get_display();
    XErrorHandler old_handler;
    Atom type;
    int ok = 1;

    if (d == NULL || hwnd == NULL)
        return 0;
    type = XInternAtom(d, "_SWF_PostMessageAtom", False);

    old_handler = begin_ignoring_errors();
    if (hwnd == HWND_BROADCAST) {
        Window root_ret, parent_ret, *tops = NULL, *kids = NULL;
        unsigned int ntops = 0, nkids = 0, i, j;

        if (XQueryTree(d, DefaultRootWindow(d), &root_ret, &parent_ret,
                       &tops, &ntops)) {
            for (i = 0; i < ntops; i++) {
                kids = NULL;
                nkids = 0;
                if (!XQueryTree(d, tops[i], &root_ret, &parent_ret,
                                &kids, &nkids))
                    continue;   /* top-level window went away */
                for (j = 0; j < nkids; j++)
                    send_post_message(d, type, kids[j], msg, wParam, lParam);
                if (kids != NULL)
                    XFree(kids);
            }
            if (tops != NULL)
                XFree(tops);
        } else {
            ok = 0;
        }
        /* Errors here are windows that went away meanwhile: not a failure. */
        end_ignoring_errors(d, old_handler);
    } else {
        send_post_message(d, type, (Window)(uintptr_t)hwnd, msg, wParam, lParam);
        if (end_ignoring_errors(d, old_handler))
            ok = 0;   /* no such window */
    }
    XFlush(d);
    return ok;
}

int SetForegroundWindow(void *hwnd)
{
    Display *d = get_display();
    XErrorHandler old_handler;
    Window w = (Window)(uintptr_t)hwnd;
    Window root = 0, parent = 0, *kids = NULL;
    unsigned int nkids = 0;
    int ok = 1;

    if (d == NULL || hwnd == NULL)
        return 0;

    old_handler = begin_ignoring_errors();
    /* Climb to the top-level ancestor: the window whose parent is the root. */
    for (;;) {
        if (!XQueryTree(d, w, &root, &parent, &kids, &nkids)) {
            ok = 0;
            break;
        }
        if (kids != NULL)
            XFree(kids);
        if (parent == root || parent == None)
            break;
        w = parent;
    }
    if (ok)
        XRaiseWindow(d, w);
    if (end_ignoring_errors(d, old_handler))
        ok = 0;
    return ok;
}
