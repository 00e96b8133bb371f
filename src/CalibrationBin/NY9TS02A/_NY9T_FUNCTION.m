; _NY9T_FUNCTION.m - NY9TS02A touch library source, copied as it is into the build folder
