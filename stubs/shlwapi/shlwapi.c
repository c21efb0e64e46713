/*
 * Stand-in for StrCmpLogicalW from Windows' shlwapi.dll, which machines other than Windows lack.
 * DisplayValueEntryLogicalComparer calls it through DllImport("shlwapi.dll"); the build compiles
 * this file into libshlwapi.so beside RenteTia.dll, where Mono's DllImport finds it.
 *
 * It compares two UTF-16 strings so that "Item 2" comes before "Item 10": a run of digits in both
 * strings compares by its numeric value, other characters compare case-insensitively. The result
 * is negative, zero or positive.
 */
#include <stdint.h>
#include <wctype.h>

static int is_digit(uint16_t c)
{
    return c >= '0' && c <= '9';
}

int StrCmpLogicalW(const uint16_t *a, const uint16_t *b)
{
    while (*a && *b) {
        if (is_digit(*a) && is_digit(*b)) {
            /* Leading zeros add nothing to the value; then the longer run is the larger number,
               and runs of one length compare digit by digit. */
            while (*a == '0') a++;
            while (*b == '0') b++;
            const uint16_t *run_a = a, *run_b = b;
            while (is_digit(*a)) a++;
            while (is_digit(*b)) b++;
            if (a - run_a != b - run_b)
                return a - run_a < b - run_b ? -1 : 1;
            for (; run_a < a; run_a++, run_b++) {
                if (*run_a != *run_b)
                    return *run_a < *run_b ? -1 : 1;
            }
        } else {
            wint_t ca = towlower(*a), cb = towlower(*b);
            if (ca != cb)
                return ca < cb ? -1 : 1;
            a++;
            b++;
        }
    }
    return (*a != 0) - (*b != 0);
}
