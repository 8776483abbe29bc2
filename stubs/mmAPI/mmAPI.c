/*
 * Plain stand-in for the native decoder API (mmAPI), a renderer that can't be had here: the two
 * entry points ELLEDEX's MMHelper declares (SDK/MMHelper.cs: MMLoadEx, MMRelease). It renders
 * nothing. MMLoadEx answers success with this stand-in's own version, activation count 0 (no
 * display is activated, so activation stays refused and the evaluation schedule in force) and no
 * in-process interface (a null HInterface), so every stream session runs in an external decoder
 * process and a session asked for in-process (-seperateprocess=0) answers its init error.
 */
#include <stdint.h>
#include <stddef.h>

#define MM_STS_NO_ERROR 0

/* MM_LOAD as MMHelper marshals it (SDK/MultiMedia.cs, Pack = 1). */
#pragma pack(push, 1)
typedef struct {
    uint32_t Major, Minor, Micro;
} MM_VERSION;

typedef struct {
    uint32_t TimeoutMS;
    void *PLogPath;
    void *HInterface;
    MM_VERSION Version;
    int32_t OutFlags;
    uint32_t ActivationCount;
} MM_LOAD;
#pragma pack(pop)

int MMLoadEx(MM_LOAD *load)
{
    load->HInterface = NULL;
    load->Version.Major = 0;
    load->Version.Minor = 1;
    load->Version.Micro = 0;
    load->OutFlags = 0;
    load->ActivationCount = 0;
    return MM_STS_NO_ERROR;
}

int MMRelease(void *hInterface)
{
    (void)hInterface;
    return MM_STS_NO_ERROR;
}
