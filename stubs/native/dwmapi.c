/* Stand-in for Windows' dwmapi.dll (Desktop Window Manager) on this host: only the functions the client's forms import. This host has no desktop composition, so it is reported off and the forms take their plain-background branch. Mono ignores PreserveSig=false, so each return value is the managed return value. */
#include <stdint.h>

/* DWM_E_COMPOSITIONDISABLED: the HRESULT Windows gives when composition is off. */
#define DWM_E_COMPOSITIONDISABLED ((int32_t)0x80263001)

typedef struct
{
    int32_t left;
    int32_t right;
    int32_t top;
    int32_t bottom;
} MARGINS;

/* The forms declare it as "bool DwmIsCompositionEnabled()" with no out parameter, so the managed
   bool (a 4-byte BOOL) is this return value: FALSE, composition is off. */
int32_t DwmIsCompositionEnabled(void)
{
    return 0;
}

/* Without composition there is no frame to extend: nothing is changed and the window keeps its
   plain client area. */
int32_t DwmExtendFrameIntoClientArea(void *hwnd, const MARGINS *margins)
{
    (void)hwnd;
    (void)margins;
    return DWM_E_COMPOSITIONDISABLED;
}
