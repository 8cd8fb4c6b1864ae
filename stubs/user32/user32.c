/* Stand-in for the Windows user32.dll functions that the program imports and calls under Mono:
   ToAscii, GetLastInputInfo and GetCaretPos. Built with gcc into libuser32.so beside Trowl.exe.
   X11 libraries and Mono's embedding functions are looked up at run time (dlopen, dlsym), so the
   build needs nothing but a C compiler. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stddef.h>
#include <stdint.h>
#include <time.h>

/* ---- ToAscii: a virtual-key code to a character, US keyboard layout ---- */

#define VK_SHIFT 0x10
#define VK_LSHIFT 0xA0
#define VK_RSHIFT 0xA1

/* Punctuation keys: virtual-key code, character without and with Shift. */
static const struct { unsigned int vk; char plain, shifted; } oem_keys[] = {
    { 0xBA, ';', ':' }, { 0xBB, '=', '+' }, { 0xBC, ',', '<' }, { 0xBD, '-', '_' },
    { 0xBE, '.', '>' }, { 0xBF, '/', '?' }, { 0xC0, '`', '~' }, { 0xDB, '[', '{' },
    { 0xDC, '\\', '|' }, { 0xDD, ']', '}' }, { 0xDE, '\'', '"' },
};

static int translate_key(unsigned int vk, int shift)
{
    static const char shifted_digits[] = ")!@#$%^&*(";
    size_t i;

    if (vk >= 'A' && vk <= 'Z')
        return shift ? (int)vk : (int)vk - 'A' + 'a';
    if (vk >= '0' && vk <= '9')
        return shift ? shifted_digits[vk - '0'] : (int)vk;
    if (vk >= 0x60 && vk <= 0x69) /* numeric keypad 0-9 */
        return (int)vk - 0x60 + '0';
    switch (vk) {
    case 0x08: return '\b';
    case 0x09: return '\t';
    case 0x0D: return '\r';
    case 0x1B: return 0x1B;
    case 0x20: return ' ';
    case 0x6A: return '*';
    case 0x6B: return '+';
    case 0x6D: return '-';
    case 0x6E: return '.';
    case 0x6F: return '/';
    }
    for (i = 0; i < sizeof oem_keys / sizeof oem_keys[0]; i++)
        if (oem_keys[i].vk == vk)
            return shift ? oem_keys[i].shifted : oem_keys[i].plain;
    return 0;
}

/* Writes the character into the low byte of *chars and returns 1, or returns 0 when the key gives
   no character. A key is down when the high bit of its entry in the 256-byte key_state is set. */
int ToAscii(unsigned int virt_key, unsigned int scan_code, const unsigned char *key_state,
            uint16_t *chars, unsigned int flags)
{
    int shift = key_state != NULL
        && ((key_state[VK_SHIFT] | key_state[VK_LSHIFT] | key_state[VK_RSHIFT]) & 0x80);
    int c = translate_key(virt_key, shift);

    (void)scan_code;
    (void)flags;
    if (c == 0 || chars == NULL)
        return 0;
    *chars = (uint16_t)c;
    return 1;
}

/* ---- GetLastInputInfo: from the X screen saver extension's idle time ---- */

typedef struct {
    unsigned int cbSize;
    unsigned int dwTime;
} LASTINPUTINFO;

/* XScreenSaverInfo from the X screen saver extension. */
typedef struct {
    unsigned long window;
    int state;
    int kind;
    unsigned long til_or_since;
    unsigned long idle;
    unsigned long event_mask;
} ScreenSaverInfo;

/* Mono's Environment.TickCount counts the milliseconds of CLOCK_MONOTONIC (not CLOCK_BOOTTIME nor
   /proc/uptime), cut to 32 bits. */
static unsigned int tick_count(void)
{
    struct timespec now;

    clock_gettime(CLOCK_MONOTONIC, &now);
    return (unsigned int)((uint64_t)now.tv_sec * 1000 + (uint64_t)now.tv_nsec / 1000000);
}

/* Sets dwTime to the tick count of the last keyboard or mouse input on the display named by
   DISPLAY and returns 1; returns 0 when there is no display or no screen saver extension. */
int GetLastInputInfo(LASTINPUTINFO *info)
{
    static void *x11, *xss; /* opened on the first call and kept */
    void *(*open_display)(const char *);
    int (*close_display)(void *);
    unsigned long (*default_root_window)(void *);
    int (*free_memory)(void *);
    int (*query_extension)(void *, int *, int *);
    ScreenSaverInfo *(*alloc_info)(void);
    int (*query_info)(void *, unsigned long, ScreenSaverInfo *);
    void *display;
    ScreenSaverInfo *saver;
    int event_base, error_base, ok = 0;

    if (x11 == NULL)
        x11 = dlopen("libX11.so.6", RTLD_LAZY);
    if (xss == NULL)
        xss = dlopen("libXss.so.1", RTLD_LAZY);
    if (info == NULL || info->cbSize != sizeof *info || x11 == NULL || xss == NULL)
        return 0;
    open_display = (void *(*)(const char *))dlsym(x11, "XOpenDisplay");
    close_display = (int (*)(void *))dlsym(x11, "XCloseDisplay");
    default_root_window = (unsigned long (*)(void *))dlsym(x11, "XDefaultRootWindow");
    free_memory = (int (*)(void *))dlsym(x11, "XFree");
    query_extension = (int (*)(void *, int *, int *))dlsym(xss, "XScreenSaverQueryExtension");
    alloc_info = (ScreenSaverInfo *(*)(void))dlsym(xss, "XScreenSaverAllocInfo");
    query_info = (int (*)(void *, unsigned long, ScreenSaverInfo *))dlsym(xss, "XScreenSaverQueryInfo");

    display = open_display(NULL);
    if (display == NULL)
        return 0;
    if (query_extension(display, &event_base, &error_base)) {
        saver = alloc_info();
        if (saver != NULL && query_info(display, default_root_window(display), saver)) {
            info->dwTime = tick_count() - (unsigned int)saver->idle;
            ok = 1;
        }
        if (saver != NULL)
            free_memory(saver);
    }
    close_display(display);
    return ok;
}

/* ---- GetCaretPos: the caret that Mono's Windows Forms draws itself ---- */

typedef struct {
    int x;
    int y;
} POINT;

/* Reads the static field XplatUIX11.Caret of Mono's System.Windows.Forms through Mono's embedding
   functions (exported by the mono executable running this library). Fills *point with the caret
   position in client coordinates of the window holding it and returns 1; returns 0 when no window
   holds a caret or Windows Forms runs on another driver. */
int GetCaretPos(POINT *point)
{
    void *(*image_loaded)(const char *) = dlsym(RTLD_DEFAULT, "mono_image_loaded");
    void *(*class_from_name)(void *, const char *, const char *) = dlsym(RTLD_DEFAULT, "mono_class_from_name");
    void *(*get_field)(void *, const char *) = dlsym(RTLD_DEFAULT, "mono_class_get_field_from_name");
    void *(*domain_get)(void) = dlsym(RTLD_DEFAULT, "mono_domain_get");
    void *(*field_value_object)(void *, void *, void *) = dlsym(RTLD_DEFAULT, "mono_field_get_value_object");
    void *(*object_class)(void *) = dlsym(RTLD_DEFAULT, "mono_object_get_class");
    void (*field_value)(void *, void *, void *) = dlsym(RTLD_DEFAULT, "mono_field_get_value");
    void *image, *x11_class, *caret_field, *caret, *caret_class, *hwnd = NULL;
    int x, y;

    if (point == NULL || image_loaded == NULL || class_from_name == NULL || get_field == NULL
        || domain_get == NULL || field_value_object == NULL || object_class == NULL || field_value == NULL)
        return 0;
    image = image_loaded("System.Windows.Forms");
    x11_class = image != NULL ? class_from_name(image, "System.Windows.Forms", "XplatUIX11") : NULL;
    caret_field = x11_class != NULL ? get_field(x11_class, "Caret") : NULL;
    if (caret_field == NULL)
        return 0;

    /* The caret structure comes boxed; its fields are read from the box. */
    caret = field_value_object(domain_get(), caret_field, NULL);
    if (caret == NULL)
        return 0;
    caret_class = object_class(caret);
    field_value(caret, get_field(caret_class, "Hwnd"), &hwnd);
    if (hwnd == NULL)
        return 0;
    field_value(caret, get_field(caret_class, "X"), &x);
    field_value(caret, get_field(caret_class, "Y"), &y);
    point->x = x;
    point->y = y;
    return 1;
}
