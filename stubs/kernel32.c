/* Stand-in for kernel32.dll's GetACP on Linux: the ANSI code page of the current locale, taken,
   as Windows takes it from the system locale, from the first of LC_ALL, LC_CTYPE, LANG that is set. */
#include <stdlib.h>
#include <string.h>

int GetACP(void) {
    const char *names[] = { "LC_ALL", "LC_CTYPE", "LANG" };
    for (int i = 0; i < 3; i++) {
        const char *locale = getenv(names[i]);
        if (locale && *locale) {
            if (strncmp(locale, "ja", 2) == 0) return 932;
            if (strncmp(locale, "zh_CN", 5) == 0) return 936;
            return 1252;
        }
    }
    return 1252;
}
