; _NY9T_COMMAND.m - placeholder for the maker's NY9TS02A touch library, which is not shipped; copied as it is into the build folder
