; NY8TM52D touch key demo code
#include "QTouch.h"
