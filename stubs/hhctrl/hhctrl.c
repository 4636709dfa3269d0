/* Stand-in for hhctrl.ocx (HTML Help), for xbPerfView's Help > Contents: there is no HTML Help viewer here, so HtmlHelpA opens
   no window and returns NULL, as HtmlHelp does when it cannot show the topic. */
#include <stdint.h>

void *HtmlHelpA(void *caller, const char *file, uint32_t command, uintptr_t data) { return 0; }
