/* Stand-in for the native srpsystools.dll (StringCrossFootRH / StringCrossFootRD), built by gcc into libsrpsystools.so
 * (Mono drops ".dll" and loads "lib<name>.so"). The original algorithm is unknown: this is a small reversible keyed
 * scrambling of Windows-1252 bytes to hex text and back. Mono hands CharSet.Ansi strings over as UTF-8, so the text
 * is converted from and to Windows-1252 here, as the original sees it on Windows. Mono gives the RD output buffer only
 * lengthD/2 + 1 bytes, so RD writes no more than that: a non-ASCII character that does not fit ends the text there. */

#include <stddef.h>

static const unsigned short cp1252[32] = {
    0x20AC, 0x0081, 0x201A, 0x0192, 0x201E, 0x2026, 0x2020, 0x2021, 0x02C6, 0x2030, 0x0160, 0x2039, 0x0152, 0x008D, 0x017D, 0x008F,
    0x0090, 0x2018, 0x2019, 0x201C, 0x201D, 0x2022, 0x2013, 0x2014, 0x02DC, 0x2122, 0x0161, 0x203A, 0x0153, 0x009D, 0x017E, 0x0178 };

static unsigned char to1252(unsigned int u)
{
    int i;
    if (u < 0x80 || (u >= 0xA0 && u <= 0xFF)) return (unsigned char)u;
    for (i = 0; i < 32; i++) if (cp1252[i] == u) return (unsigned char)(0x80 + i);
    return '?';
}

static char *put_utf8(char *out, const char *end, unsigned char b)
{
    unsigned int u = (b >= 0x80 && b < 0xA0) ? cp1252[b - 0x80] : b;
    if (out + (u < 0x80 ? 1 : u < 0x800 ? 2 : 3) > end) return NULL;
    if (u < 0x80) { *out++ = (char)u; }
    else if (u < 0x800) { *out++ = (char)(0xC0 | (u >> 6)); *out++ = (char)(0x80 | (u & 0x3F)); }
    else { *out++ = (char)(0xE0 | (u >> 12)); *out++ = (char)(0x80 | ((u >> 6) & 0x3F)); *out++ = (char)(0x80 | (u & 0x3F)); }
    return out;
}

/* key byte for position i: depends on the key, the position and the cross foot (sum) of the plain bytes before it */
static unsigned char keybyte(int key, int i, unsigned long sum)
{
    return (unsigned char)((key * 73 + i * 29 + sum) & 0xFF);
}

static int hexval(char c)
{
    if (c >= '0' && c <= '9') return c - '0';
    if (c >= 'A' && c <= 'F') return c - 'A' + 10;
    if (c >= 'a' && c <= 'f') return c - 'a' + 10;
    return 0;
}

/* plain text (lengthD characters) -> 2 hex digits per character in textH */
unsigned long StringCrossFootRH(int key, int lengthD, const char *textD, char *textH)
{
    static const char hex[] = "0123456789ABCDEF";
    const unsigned char *s = (const unsigned char *)textD;
    unsigned long sum = 0;
    int i;
    for (i = 0; i < lengthD && *s; i++) {
        unsigned int u = *s++;
        unsigned char b, e;
        if (u >= 0xC0) {
            int more = u >= 0xF0 ? 3 : u >= 0xE0 ? 2 : 1;
            u &= 0x3F >> more;
            while (more-- > 0 && (*s & 0xC0) == 0x80) u = (u << 6) | (*s++ & 0x3F);
        }
        b = to1252(u);
        e = b ^ keybyte(key, i, sum);
        sum += b;
        textH[2 * i] = hex[e >> 4];
        textH[2 * i + 1] = hex[e & 0x0F];
    }
    textH[2 * i] = '\0';
    return sum;
}

/* hex text (lengthD digits) -> plain text in textD */
unsigned long StringCrossFootRD(int key, int lengthD, const char *textH, char *textD)
{
    unsigned long sum = 0;
    char *out = textD, *next;
    int i;
    for (i = 0; i < lengthD / 2; i++) {
        unsigned char e = (unsigned char)(hexval(textH[2 * i]) << 4 | hexval(textH[2 * i + 1]));
        unsigned char b = e ^ keybyte(key, i, sum);
        sum += b;
        if ((next = put_utf8(out, textD + lengthD / 2, b)) == NULL) break;
        out = next;
    }
    *out = '\0';
    return sum;
}
