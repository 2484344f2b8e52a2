/*
 * postmessage.c - posts a registered window message to every window on the
 * X display, the way the Windows programs around TSS do with
 * RegisterWindowMessage + PostMessage(HWND_BROADCAST, ...): an updater or
 * tray tool asking a running TSS to show itself or exit, or the messenger
 * sending its reply. It uses the user32 stand-in (user32.c), so a Mono
 * WinForms window gets the message in its WndProc.
 *
 * Usage: postmessage NAME [wParam] [lParam]
 *   wParam, lParam: decimal or 0x hex, 0..0xFFFFFFFF, default 0.
 * Exit status: 0 sent, 1 registration or posting failed, 2 bad arguments.
 *
 * Build: gcc -O2 -o postmessage stubs/user32/postmessage.c stubs/user32/user32.c -lX11
 */

#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* From user32.c */
unsigned int RegisterWindowMessage(const char *name);
int PostMessage(void *hwnd, unsigned int msg, void *wParam, void *lParam);

#define HWND_BROADCAST ((void *)0xFFFF)

/* Parses decimal or 0x hex into *out; returns 0 if text is not a number
   in 0..0xFFFFFFFF. */
static int parse_number(const char *text, unsigned long *out)
{
    unsigned long long value;
    char *end;
    int base = 10;

    if (text[0] == '0' && (text[1] == 'x' || text[1] == 'X')) {
        base = 16;
        text += 2;
    }
    /* strtoull would skip spaces and accept a sign: allow digits only. */
    if (text[0] == '\0' || text[0] == ' ' || text[0] == '+' || text[0] == '-')
        return 0;
    value = strtoull(text, &end, base);
    if (*end != '\0' || value > 0xFFFFFFFFULL)
        return 0;
    *out = (unsigned long)value;
    return 1;
}

static int usage(void)
{
    fprintf(stderr,
            "usage: postmessage NAME [wParam] [lParam]\n"
            "  Broadcasts the registered window message NAME to all windows.\n"
            "  wParam, lParam: decimal or 0x hex, 0..0xFFFFFFFF (default 0).\n");
    return 2;
}

int main(int argc, char **argv)
{
    unsigned long wParam = 0, lParam = 0;
    unsigned int msg;

    if (argc < 2 || argc > 4 || argv[1][0] == '\0')
        return usage();
    if (argc > 2 && !parse_number(argv[2], &wParam))
        return usage();
    if (argc > 3 && !parse_number(argv[3], &lParam))
        return usage();

    msg = RegisterWindowMessage(argv[1]);
    if (msg == 0) {
        fprintf(stderr, "postmessage: cannot register \"%s\" (is DISPLAY set?)\n",
                argv[1]);
        return 1;
    }
    if (!PostMessage(HWND_BROADCAST, msg, (void *)(uintptr_t)wParam,
                     (void *)(uintptr_t)lParam)) {
        fprintf(stderr, "postmessage: posting message 0x%X failed\n", msg);
        return 1;
    }
    return 0;
}
