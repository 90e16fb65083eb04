/*
 * secstr: native memory helpers behind Dratanor.ConnectionManager.SecureStrings (SecStrNative.cs).
 * Buffers live outside the managed heap, are kept obfuscated with a per-process random key,
 * and are overwritten before they are released.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <time.h>

#if defined(_WIN32)
#define SECSTR_API __declspec(dllexport)
#else
#define SECSTR_API __attribute__((visibility("default")))
#include <sys/mman.h>
#include <unistd.h>
#endif

#define KEY_SIZE 64

static unsigned char secstr_key[KEY_SIZE];
static volatile int secstr_key_ready = 0;

static void secstr_init_key(void)
{
    size_t got = 0;
    FILE *f;
    int i;

    if (secstr_key_ready)
        return;

    f = fopen("/dev/urandom", "rb");
    if (f != NULL)
    {
        got = fread(secstr_key, 1, KEY_SIZE, f);
        fclose(f);
    }
    if (got != KEY_SIZE)
    {
        uint64_t seed = (uint64_t)time(NULL) ^ (uint64_t)(uintptr_t)&seed;
        for (i = 0; i < KEY_SIZE; i++)
        {
            seed = seed * 6364136223846793005ULL + 1442695040888963407ULL;
            secstr_key[i] = (unsigned char)(seed >> 56);
        }
    }
    /* a zero key byte would leave that position in clear text */
    for (i = 0; i < KEY_SIZE; i++)
        if (secstr_key[i] == 0)
            secstr_key[i] = (unsigned char)(0xA5 ^ i);
    secstr_key_ready = 1;
}

#if !defined(_WIN32)
/* make the key when the library is loaded, before any thread can use it */
__attribute__((constructor)) static void secstr_load(void)
{
    secstr_init_key();
}
#endif

SECSTR_API void secstr_clear(void *buffer, int len)
{
    volatile unsigned char *p = (volatile unsigned char *)buffer;
    int i;

    if (p == NULL || len <= 0)
        return;
    for (i = 0; i < len; i++)
        p[i] = 0;
}

SECSTR_API void *secstr_alloc(int len)
{
    void *p;

    if (len <= 0)
        return NULL;
    p = calloc(1, (size_t)len);
#if !defined(_WIN32)
    if (p != NULL)
        mlock(p, (size_t)len); /* best effort: keep it out of swap */
#endif
    return p;
}

SECSTR_API void secstr_free(void *buffer, int len)
{
    if (buffer == NULL)
        return;
    secstr_clear(buffer, len);
#if !defined(_WIN32)
    if (len > 0)
        munlock(buffer, (size_t)len);
#endif
    free(buffer);
}

SECSTR_API void secstr_copy(void *dest, const void *src, int len)
{
    if (dest == NULL || src == NULL || len <= 0)
        return;
    memmove(dest, src, (size_t)len);
}

/* XOR with the process key, position-dependent only: restore undoes obfuscate, and copies stay readable */
static void secstr_xor(unsigned char *p, int len)
{
    int i;

    secstr_init_key();
    for (i = 0; i < len; i++)
        p[i] ^= (unsigned char)(secstr_key[i % KEY_SIZE] + (unsigned char)(i / KEY_SIZE));
}

SECSTR_API void secstr_obfuscate(void *buffer, int len)
{
    if (buffer == NULL || len <= 0)
        return;
    secstr_xor((unsigned char *)buffer, len);
}

SECSTR_API void secstr_restore(void *buffer, int len)
{
    if (buffer == NULL || len <= 0)
        return;
    secstr_xor((unsigned char *)buffer, len);
}
