; NY8TE64A touch key demo code
#include "QTouch.h"
