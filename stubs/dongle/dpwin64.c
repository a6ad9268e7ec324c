/*
 * Stand-in for dpwin64.dll, the dongle vendor's runtime, which belongs to the dongle and can't be
 * had here. It answers as a machine without a dongle: every call returns NO_DONGLES_DETECTED.
 * Build (Windows x64 DLL): x86_64-w64-mingw32-gcc -shared -o dpwin64.dll dpwin64.c
 */
#define NO_DONGLES_DETECTED 401

__declspec(dllexport) int __stdcall DDProtCheck(void *dris, unsigned char *data)
{
    (void)dris;
    (void)data;
    return NO_DONGLES_DETECTED;
}

__declspec(dllexport) int __stdcall DDGetNetUserList(const char *licence_name, int *num_net_users,
    unsigned char *nu_info_bytes, int num_info_structs, int *extended_error)
{
    (void)licence_name;
    (void)nu_info_bytes;
    (void)num_info_structs;
    *num_net_users = 0;
    *extended_error = 0;
    return NO_DONGLES_DETECTED;
}
